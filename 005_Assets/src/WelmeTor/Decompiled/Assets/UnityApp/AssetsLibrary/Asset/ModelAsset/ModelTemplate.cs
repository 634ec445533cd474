/*
 * Asset template, creatable from the WelmeTor/AssetsLibrary asset menu, that adds an
 * ObjectCategory model type to the inherited asset fields.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary  // UnityApp层
{
    [CreateAssetMenu(fileName = "Model Asset Template", menuName = "WelmeTor/AssetsLibrary/Model Asset Template")]
    public class ModelTemplate : AssetScriptableObjectBase
    {
        public ObjectCategory modelType;
    }
}
