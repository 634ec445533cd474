/*
 * Adds no members: it is a LinkBehaviour under a second public name, with identical serialization
 * and relinking.
 */
using System;

namespace UMod.Shared.Linker
{
    [Serializable, ModDontCompile]
    public class ModBehaviourLink : LinkBehaviour
    {
    }
}
