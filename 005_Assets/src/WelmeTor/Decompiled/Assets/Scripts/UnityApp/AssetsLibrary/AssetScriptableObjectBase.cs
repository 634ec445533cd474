using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Collections;

namespace WelmeTor.UnityApp.AssetsLibrary  // UnityApp层
{
    /// <summary>
    /// 所有资产模板的基类。含有资产的基本信息，可以以此方法拓展自定义的资产模板。
    /// </summary>
    public abstract class AssetScriptableObjectBase : ScriptableObject, IPreviewableAsset
    {
        [ReadOnly] public string GUID;

        public string label;

        public string category;

        /// <summary>
        /// Initialized so a new asset's tag list starts empty rather than null.
        /// </summary>
        public List<string> tags = new();

        public Sprite preview;

        /// <summary>
        /// The path of the asset file.<br/>
        /// If the asset is from workspace, the path is relative to the workspace path.<br/>
        /// If the asset is from app built in asset, the path is relative to the workspace path too.
        /// </summary>
        public string assetPath;

        #region Implementation of IPreviewableAsset

        /// <summary>
        /// Each getter reads its serialized field directly, with no fallback for empty values.
        /// </summary>
        public string GetCategory() => category;

        public Sprite GetPreview() => preview;

        public string GetLabel() => label;

        public string GetGUID() => GUID;

        /// <summary>
        /// Returns the list itself, not a copy, so casting it back allows edits to the asset.
        /// </summary>
        public IEnumerable<string> GetTags() => tags;

        #endregion
    }
}
