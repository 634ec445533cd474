/*
 * Persists a Vector3Int for a linked member, registered with ModLinker through its LinkTypeHandler
 * attribute.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler
{
    [LinkTypeHandler(typeof(Vector3Int))]
    internal sealed class TypeHandler_Vector3Int : LinkHandler<Vector3Int>
    {
        /// <summary>
        /// (0, 0, 0) equals default(Vector3Int), so Deserialize returns null for it.
        /// </summary>
        [SerializeField]
        private Vector3Int vec3 = new Vector3Int();

        protected override Vector3Int PersistentValue
        {
            get
            {
                return vec3;
            }

            set
            {
                vec3 = value;
            }
        }
    }
}
