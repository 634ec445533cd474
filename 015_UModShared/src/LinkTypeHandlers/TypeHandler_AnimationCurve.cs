/*
 * Persists an AnimationCurve for a linked member, registered with ModLinker through its
 * LinkTypeHandler attribute.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
    [LinkTypeHandler(typeof(AnimationCurve))]
    internal sealed class TypeHandler_AnimationCurve : LinkHandler<AnimationCurve>
    {
        /// <summary>
        /// Starts non-null, so Deserialize returns the curve until a null one is stored.
        /// </summary>
        [SerializeField]
        private AnimationCurve curve = new AnimationCurve();

        protected override AnimationCurve PersistentValue
        {
            get
            {
                return curve;
            }

            set
            {
                curve = value;
            }
        }
    }
}
