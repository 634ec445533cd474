/*
 * Asset template, creatable from the WelmeTor/AssetsLibrary asset menu, that adds a two-component
 * size to the inherited asset fields.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.AssetsLibrary  // UnityApp层
{
    [CreateAssetMenu(fileName = "Material Asset Template", menuName = "WelmeTor/AssetsLibrary/Material Asset Template")]
    public class MaterialTemplate : AssetScriptableObjectBase
    {
        public Vector2 size;
    }
}
