// Stand-in for Unity's [Preserve] (keeps code from being stripped).
using System;

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute
    {
    }
}
