/*
 * Loads the simulation's asset catalogs through Unity Addressables and wraps Addressables load and
 * download calls for the rest of the app. Awake runs the whole startup synchronously. It
 * initializes Addressables behind the loading screen, then blocks on loading the local category
 * asset, the catalog manager and every material asset, in that order. The order matters because
 * material indexing needs the catalog lists that the catalog manager callback creates. Results go
 * into shared dictionaries keyed by label and by catalog name, and a coroutine with an Update poll
 * can download a labeled group while showing progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTHandles;
using UMod;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using WelmeTor.UnityApp.AssetsLibrary;
using Object = UnityEngine.Object;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// The negative execution order makes this Awake run before scripts with the default order, so
    /// Instance is set before they read it.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class AssetsManager : MonoBehaviour
    {
        public static AssetsManager Instance;
        public AssetReplacementCatalog assetCatalog;



        public bool loadDynamic;

        public ToolBar toolBar;


        public SimAssetCategory loadedAssetCatalog;
        public SimAssetCategory localAssetCatalog;
        /// <summary>
        /// Keyed by asset label; a repeated label replaces the earlier entry.
        /// </summary>
        public Dictionary<string, AssetBase> assetsByName = new Dictionary<string, AssetBase>();


        /// <summary>
        /// Holds one list per catalog name, created in LoadAssetCatalogManager; each material is
        /// added to the list of its main category and to the list of its sub category.
        /// </summary>
        public Dictionary<string, List<AssetBase>> assetsByCatalog = new Dictionary<string, List<AssetBase>>();

        void LoadLocalModelCategory(AsyncOperationHandle<SimAssetCategory> op)
        {
            // Instantiate copies the loaded ScriptableObject, so runtime changes don't alter the
            // asset that Addressables holds.
            localAssetCatalog = Instantiate(op.Result);
            Debug.Log(string.Format("Load Categories Count <{0}>", localAssetCatalog.categories.Count));
        }
        

        #region Dynamic Loading

        /// <summary>
        /// Returns the number of bytes still to download for the label, where zero means the
        /// content is already cached; T plays no part in the call.
        /// </summary>
        public AsyncOperationHandle<long> GetDownloadSizeHandle<T>(string label)
        {
            return Addressables.GetDownloadSizeAsync(label);
        }
        

        #endregion Dynamic Loading

        private void Awake()
        {
            Instance = this;
            Debug.Log("<color=#ff8400>[AssetsManager] Start Init </color>");
            InitializeAddressableAssets();
            LoadModCatagories();
            AssetsManagerDone();
        }

        void LoadModCatagories()
        {
            var handle = Addressables.LoadAssetAsync<SimAssetCategory>("LocalModelCategory");
            handle.Completed += LoadLocalModelCategory;
            handle.WaitForCompletion();


            //Load Asset Catalog Manager
            var manCat = Addressables.LoadAssetAsync<AssetCatalogManager>("CatalogManager");
            manCat.Completed += LoadAssetCatalogManager;
            // This load must finish before the material load, because AddGeneralAsset indexes
            // assetsByCatalog lists that exist only after LoadAssetCatalogManager has run.
            manCat.WaitForCompletion();



            //Load General Assets
            var generalAssetHandle = Addressables.LoadAssetsAsync<AssetMaterial>("MaterialAsset",
                AddGeneralAsset);
            // The callback runs once for each asset carrying the MaterialAsset label.
            generalAssetHandle.WaitForCompletion();
        }

        public AssetCatalogManager assetCatalogManager;

        void LoadAssetCatalogManager(AsyncOperationHandle<AssetCatalogManager> op)
        {
            assetCatalogManager = Instantiate(op.Result);
            foreach (NewAssetCatalog category in assetCatalogManager.allCatagories)
            {
                // Assigning rather than adding means a repeated catalog name resets to a single
                // empty list instead of throwing.
                assetsByCatalog[category.name] = new List<AssetBase>();
            }
            Debug.Log("<color=#ff8400>[AssetsManager] Load AssetCatalogManager Completed </color>");
        }
            
        void AddGeneralAsset(AssetMaterial asset)
        {
            
                assetsByName[asset.label] = asset;
                // Throws KeyNotFoundException if the category isn't a catalog name from the
                // catalog manager; if the main and sub category match, the asset goes into that
                // list twice.
                assetsByCatalog[asset.mainCategory].Add(asset);
                assetsByCatalog[asset.subCategory].Add(asset);
            
        }
        

        void AssetsManagerDone()
        {
            Debug.Log("AssetsManager Init End");
        }


        #region Addressable Asset Management

        void InitializeAddressableAssets()
        {
            LoadingManager.Instance.Open();
            LoadingManager.Instance.SetProgress(LocalizationExtensions.Localize("Initialize Assets", default(Nullable<SystemLanguage>)), -1);
            AsyncOperationHandle<IResourceLocator> initialize = Addressables.InitializeAsync();
            // Blocks the main thread until the content catalog is ready, so the later loads in
            // Awake can resolve their keys.
            initialize.WaitForCompletion();
            
        }
        
        public AsyncOperationHandle DependenciesAssetHandle(AssetScriptableObjectBase asset)
        {
            // Without an autoRelease argument the default is false, so the caller owns the handle
            // and must release it.
            return Addressables.DownloadDependenciesAsync(asset.assetPath);
        }
        

        public AsyncOperationHandle DownloadAssetDependenciesAutoRelease(AssetScriptableObjectBase asset)
        {
            
            // With autoRelease true the handle is freed on completion, so callers shouldn't read
            // its status afterwards.
            return Addressables.DownloadDependenciesAsync(asset.assetPath,true);
        }

        public AsyncOperationHandle DownloadBaseDependencies(AssetScriptableObjectBase asset)
        {
            
            return Addressables.DownloadDependenciesAsync(asset.assetPath,false);
        }
        public AsyncOperationHandle DownloadScriptableDependencies(AssetScriptableObjectBase asset)
        {
            
            return Addressables.DownloadDependenciesAsync(asset.assetPath);
        }
        
        public AsyncOperationHandle DownloadDependenciesAutoRelease(AssetScriptableObjectBase asset)
        {
            
            return Addressables.DownloadDependenciesAsync(asset.assetPath,true);
        }

        public AsyncOperationHandle DownloadAssetDependencies(AssetScriptableObjectBase asset)
        {
            
            // Makes the same call as DependenciesAssetHandle and DownloadScriptableDependencies.
            return Addressables.DownloadDependenciesAsync(asset.assetPath);
        }

        public T LoadAsset<T>(AssetBase asset)
        {
            // Blocks until the asset is loaded; the handle is never released here, so the asset
            // stays loaded.
            return Addressables.LoadAssetAsync<T>(asset.assetPath).WaitForCompletion();
        }

        
        public AsyncOperationHandle<T> LoadAssetHandle<T>(AssetScriptableObjectBase asset)
        {
            return Addressables.LoadAssetAsync<T>(asset.assetPath);
            
        }

        public T LoadAsset<T>(AssetScriptableObjectBase asset)
        {
            return LoadAssetHandle<T>(asset).WaitForCompletion();
        }

        #endregion Addressable Asset Management
        
        private AsyncOperationHandle downloadHandle;

        void Update()
        {
            // A default handle is invalid, so this does nothing until ModelDownloadRoutine assigns
            // one.
            if (downloadHandle.IsValid())
            {
                var p = downloadHandle.GetDownloadStatus().Percent;
                if (p < 1f)
                {
                    LoadingManager.Instance.SetProgress("Downloading", p);
                }
                else if (downloadHandle.GetDownloadStatus().IsDone)
                {
                    Debug.Log("done");
                    // Releasing invalidates the handle, so this branch runs once and
                    // AssetsManagerDone follows the finished download.
                    Addressables.Release(downloadHandle);
                    
                    AssetsManagerDone();
                    
                }
            }
        }

        private IEnumerator ModelDownloadRoutine()
        {
            LoadingManager.Instance.SetProgress("Get Downloasize", -1f);
            var label = "ModelCatagory";
            var getSizeHandle = Addressables.GetDownloadSizeAsync(label);
            yield return getSizeHandle;
            Debug.Log("size"+getSizeHandle.Result.ToString());
            if (getSizeHandle.Result > 0)
            {
                // autoRelease false keeps the handle valid so Update can poll it and release it.
                downloadHandle =
                    Addressables.DownloadDependenciesAsync(label, false);
                yield return downloadHandle;
                yield break;
            }
            // A size of zero means there is nothing to download, so init finishes right away.
            AssetsManagerDone();
        }
    }
}
