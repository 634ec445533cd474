/*
 * Persists a Vector2Int for a linked member, registered with ModLinker through its LinkTypeHandler
 * attribute.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
    [LinkTypeHandler(typeof(Vector2Int))]
    internal sealed class TypeHandler_Vector2Int : LinkHandler<Vector2Int>
    {

        /// <summary>
        /// (0, 0) equals default(Vector2Int), so Deserialize returns null for it.
        /// </summary>
        [SerializeField]
        private Vector2Int vec2 = new Vector2Int();

        protected override Vector2Int PersistentValue
        {
            get
            {
                return vec2;
            }

            set
            {
                vec2 = value;
            }
        }
    }
}
