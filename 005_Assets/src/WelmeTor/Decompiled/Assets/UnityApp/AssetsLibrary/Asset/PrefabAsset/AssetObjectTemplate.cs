/*
 * MonoBehaviour that carries an asset's label, GUID, category, tags, preview sprite and
 * PrototypeKind, and exposes them through IPreviewableAsset getters. Each getter returns its field
 * unchanged, so callers see exactly what is assigned on the component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary  // UnityApp层
{
    /// <summary>
    /// 资产对象模板。所有组件资产的基类，提供基础的 IPreviewableAsset 接口实现；所有场景组件实例都需要包含此类并绑定相应的资源信息。
    /// </summary>
    public class AssetObjectTemplate : MonoBehaviour, IPreviewableAsset
    {
        /// <summary>
        /// Returned by GetPrefabType.
        /// </summary>
        public PrototypeKind assetTemplateType;
        public string label;
        public string GUID;
        public string category;
        /// <summary>
        /// Unlike the list in AssetScriptableObjectBase, this field has no initializer.
        /// </summary>
        public List<string> tags;
        public Sprite preview;

        #region Implementation of IPreviewableAsset

        public string GetCategory()
        {
            return this.category;
        }

        public Sprite GetPreview()
        {
            return this.preview;
        }

        public string GetLabel()
        {
            return this.label;
        }

        public string GetGUID()
        {
            return this.GUID;
        }

        public IEnumerable<string> GetTags()
        {
            // Returns the list reference itself, so callers get the live collection and not a
            // snapshot.
            return this.tags;
        }

        public PrototypeKind GetPrefabType()
        {
            return this.assetTemplateType;
        }

        #endregion
    }
}
