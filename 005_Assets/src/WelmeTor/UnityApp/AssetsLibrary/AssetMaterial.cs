/*
 * Defines a material asset type and a catalog asset for grouping assets in the Unity editor.
 * AssetMaterial answers many virtual queries, each with a fixed PrototypeSourceKind of Model or
 * Material, so a subclass can change any single answer by overriding one method. SimAssetCategory
 * holds a tree three levels deep: categories contain sub-categories, which hold the asset
 * references. The two nested classes carry no behavior; they let Unity serialize that tree into
 * the catalog asset and edit it in the Inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary
{
    /// <summary>
    /// Adds a Create menu entry under the given path; new instances get the default file name
    /// "Material Asset".
    /// </summary>
    [CreateAssetMenu(fileName = "Material Asset", menuName = "WelmeTor/AssetsLibrary/Material Asset")]
    public class AssetMaterial : AssetBase
    {
        /// <summary>
        /// Each of these methods returns a constant and reads no state, so the answer never varies
        /// per instance; callers must not assume the Model or Material result follows the method's
        /// number, since GetModelKind03 comes right after GetMaterialKind05.
        /// </summary>
        public virtual PrototypeSourceKind GetModelKind01() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind02() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind01() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind02() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind03() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind04() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind05() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind03() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind04() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind05() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind06() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind07() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind08() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind09() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind06() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind07() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind10() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind08() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind09() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind10() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind11() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind12() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind11() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind12() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind13() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind14() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind13() => PrototypeSourceKind.Model;
        /// <summary>
        /// Overrides the base class's CreateDescriptor, so a caller holding this object as
        /// AssetBase gets Material; it is not sealed, so subclasses may override it again.
        /// </summary>
        public override PrototypeSourceKind CreateDescriptor() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind14() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind16() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind15() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind17() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind16() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind17() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind18() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind18() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind19() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind20() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind21() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind19() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind22() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind23() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind24() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetModelKind20() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetModelKind21() => PrototypeSourceKind.Model;
        public virtual PrototypeSourceKind GetMaterialKind25() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind26() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind27() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind28() => PrototypeSourceKind.Material;
        public virtual PrototypeSourceKind GetMaterialKind29() => PrototypeSourceKind.Material;
    }


    /// <summary>
    /// Assets created from this entry get the default file name "Asset Replacement Catalog", while
    /// the menu lists the entry as "Asset Category".
    /// </summary>
    [CreateAssetMenu(fileName = "Asset Replacement Catalog", menuName = "WelmeTor/AssetsLibrary/Asset Category")]
    public class SimAssetCategory : ScriptableObject
    {
        /// <summary>
        /// Top level of the tree: an asset is reached through a category, then one of its
        /// subCategories, then that sub-category's assets list.
        /// </summary>
        public List<AssetCategory> categories;
    }

    /// <summary>
    /// Serializable lets Unity store instances inline inside the owning catalog asset rather than
    /// as separate assets, and edit them in the Inspector; without it these entries would not be
    /// saved.
    /// </summary>
    [System.Serializable]
    public class AssetCategory
    {
        /// <summary>
        /// label and iconCode are plain strings with no checks here, so empty or duplicate values
        /// are accepted.
        /// </summary>
        public string label;
        public string iconCode;
        /// <summary>
        /// Second level of the tree; each sub-category owns its own asset list.
        /// </summary>
        public List<SubAssetCategory> subCategories;
    }

    /// <summary>
    /// Also needs Serializable because it sits inline in AssetCategory.subCategories; without the
    /// attribute those lists would not be saved.
    /// </summary>
    [System.Serializable]
    public class SubAssetCategory
    {
        public string label;
        public string iconCode;
        /// <summary>
        /// Holds references to separate asset objects, not copies, so the same asset can appear in
        /// several sub-categories, and an entry can be null when its asset is missing.
        /// </summary>
        public List<AssetScriptableObjectBase> assets;
    }
}
