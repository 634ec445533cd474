/*
 * Builds a lookup from code to catalog asset in Start by matching each modelMap entry's AssetCode
 * against every catalog asset's path, then loads the matched asset as a GameObject on request.
 * Lookups before Start find nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelmeTor.UnityApp.AssetsLibrary;
using AssetCategory = WelmeTor.UnityApp.AssetsLibrary.AssetCategory;

namespace WelmeTor.UnityApp.Simulation
{
	/// <summary>
	/// The negative order makes this Start run before scripts at the default order.
	/// </summary>
	[DefaultExecutionOrder(-49)]
	public class VeldeVoAssetsMap : MonoBehaviour
	{
		public GameObject GetModelFromCode(string pm_code, out AssetScriptableObjectBase asset)
		{
			// An unknown code returns null and sets asset to null.
			if (!this._dicPMCode2AssetMap.TryGetValue(pm_code, out asset))
			{
				return null;
			}
			return AssetsManager.Instance.LoadAsset<GameObject>(asset);
		}

		public List<PMAssetMap> modelMap;

		private readonly Dictionary<string, AssetScriptableObjectBase> _dicPMCode2AssetMap = new Dictionary<string, AssetScriptableObjectBase>();

        private void Start()
        {
            int assetCount = 0;
            foreach (var pmAssetMap in modelMap)
            {
                foreach (AssetCategory category in AssetsManager.Instance.localAssetCatalog.categories)
                {
                    foreach (SubAssetCategory subCategories in category.subCategories)
                    {
                        foreach (AssetScriptableObjectBase asset in subCategories.assets)
                        {
                            assetCount++;
                            if (asset.assetPath == pmAssetMap.AssetCode)
                            {
                                // Duplicate PMCodes or paths overwrite, so the last match wins.
                                _dicPMCode2AssetMap[pmAssetMap.PMCode] = asset;
                            }
                        }
                    }
                }
            }
            if (modelMap.Count > 0)
            {
                // Each entry counts every catalog asset once, so 3 entries over 20 assets give 60,
                // divided back to 20.
                assetCount /= modelMap.Count();
            }
            Debug.Log($"Init PMMap ,Asset Count <{assetCount}>, Load Assets Count <{_dicPMCode2AssetMap.Count}>");
        }
	}
}
