// Stand-in for UnityEngine.Gradient: a colour gradient value that scripts hold and serialize (nothing evaluates it here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds no colour or alpha keys in this stub, unlike Unity's Gradient.
    /// </summary>
    [Serializable]
    public class Gradient
    {
    }
}
