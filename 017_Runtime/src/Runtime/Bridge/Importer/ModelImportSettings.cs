/*
 * Holds the per-import options: the material importer, the texture import mode, fallback use,
 * z-fighting offsets, colliders and normal recalculation. MakeCopy gives an independent copy of
 * the flags.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    [Serializable]
    public class ModelImportSettings
    {
        public MaterialImporter materialImporter;

        public MaterialsAndTexturesImportMode materialsAndTexturesImportMode =
            MaterialsAndTexturesImportMode.Embedded;

        [SerializeField]
        public bool useFallbackMaterial = true;

        [SerializeField]
        public bool resolveZFighting = true;

        [SerializeField]
        public bool addCollider = true;

        [SerializeField]
        public bool recalculateNormal = true;


        /// <summary>
        /// The copy is shallow. The flags and mode are copied by value, but both settings objects
        /// keep referring to the same MaterialImporter asset.
        /// </summary>
        public ModelImportSettings MakeCopy()
        {
            return new ModelImportSettings()
            {
                materialImporter = materialImporter,
                materialsAndTexturesImportMode = materialsAndTexturesImportMode,
                useFallbackMaterial = useFallbackMaterial,
                resolveZFighting = resolveZFighting,
                addCollider = addCollider,
                recalculateNormal = recalculateNormal,
            };
        }
    }
}
