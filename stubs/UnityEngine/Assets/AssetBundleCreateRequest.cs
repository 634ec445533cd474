// Stand-in for UnityEngine.AssetBundleCreateRequest: the bundle is read at once, so the request is done when made.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }

        public AssetBundle assetBundle { get; }
    }
}
