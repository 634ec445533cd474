/*
 * Persists a LayerMask for a linked member, registered with ModLinker through its LinkTypeHandler
 * attribute.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
    [LinkTypeHandler(typeof(LayerMask))]
    internal sealed class TypeHandler_LayerMask : LinkHandler<LayerMask>
    {
        /// <summary>
        /// A mask of 0 equals default(LayerMask), so Deserialize returns null for it.
        /// </summary>
        [SerializeField]
        private LayerMask mask = new LayerMask();

        protected override LayerMask PersistentValue
        {
            get
            {
                return mask;
            }

            set
            {
                mask = value;
            }
        }
    }
}
