/*
 * Persists a Gradient for a linked member, registered with ModLinker through its LinkTypeHandler
 * attribute.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
    [LinkTypeHandler(typeof(Gradient))]
    internal sealed class TypeHandler_Gradient : LinkHandler<Gradient>
    {
        /// <summary>
        /// Starts non-null, so Deserialize returns it instead of null.
        /// </summary>
        [SerializeField]
        private Gradient gradient = new Gradient();

        protected override Gradient PersistentValue
        {
            get
            {
                return gradient;
            }

            set
            {
                gradient = value;
            }
        }
    }
}
