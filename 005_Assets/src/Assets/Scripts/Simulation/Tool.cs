/*
 * Pairs a UI toggle with the type name of a window.
 */
using System;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    [Serializable]
    public struct Tool
    {
        public Toggle toggle;
        public string windowTypeName;
    }
}
