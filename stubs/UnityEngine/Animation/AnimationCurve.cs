// Stand-in for UnityEngine.AnimationCurve: a curve value that scripts hold and serialize (nothing evaluates it here).
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
    }
}
