/*
 * Class-level attribute that records one Type, in the public field handledType, set by its
 * constructor.
 */
using System;
using UnityEngine;

namespace UMod
{
    [AttributeUsage(System.AttributeTargets.Class)]
    sealed internal class TypeLinkHandlerAttribute : System.Attribute
    {
        public Type handledType;

        public TypeLinkHandlerAttribute(Type handledType)
        {
            this.handledType = handledType;
        }
    }
}
