using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary
{
    [CreateAssetMenu(fileName = "Material Asset", menuName = "WelmeTor/AssetsLibrary/Material Asset")]
    public class AssetMaterial : AssetBase
    {
        public override PrototypeSourceKind GetModelKind01() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind02() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind01() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind02() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind03() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind04() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind05() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind03() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind04() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind05() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind06() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind07() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind08() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind09() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind06() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind07() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind10() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind08() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind09() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind10() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind11() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind12() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind11() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind12() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind13() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind14() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind13() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind CreateDescriptor() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind14() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind16() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind15() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind17() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind16() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind17() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind18() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind18() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind19() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind20() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind21() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind19() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind22() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind23() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind24() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetModelKind20() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetModelKind21() => PrototypeSourceKind.Model;
        public override PrototypeSourceKind GetMaterialKind25() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind26() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind27() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind28() => PrototypeSourceKind.Material;
        public override PrototypeSourceKind GetMaterialKind29() => PrototypeSourceKind.Material;
    }


    [CreateAssetMenu(fileName = "Asset Replacement Catalog", menuName = "WelmeTor/AssetsLibrary/Asset Category")]
    public class SimAssetCategory : ScriptableObject
    {
        public List<AssetCategory> categories;
    }

    [System.Serializable]
    public class AssetCategory
    {
        public string label;
        public string iconCode;
        public List<SubAssetCategory> subCategories;
    }

    [System.Serializable]
    public class SubAssetCategory
    {
        public string label;
        public string iconCode;
        public List<AssetScriptableObjectBase> assets;
    }
}
