/*
 * Runs a download control for a tree view row. Init locks the row against selection, shows the
 * button and background, and asks the assets manager for the asset's download size. If that size
 * is above zero, a button click starts a dependencies download and shows the loading animation.
 * Update then polls the handle each frame until it is complete, and EndDownload makes the row
 * selectable and hides the controls. If the size is zero, EndDownload runs at once.
 */
using System.Collections;
using System.Collections.Generic;
using Battlehub.UIControls;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelmeTor.UnityApp.AssetsLibrary;

/*
 * 1) click button
 * 2) button in loop
 * 3) asset downloaded?
 * 4) then close button
 */
namespace WelmeTor.UnityApp.Simulation
{
    public class AssetDownload : MonoBehaviour
    {
        public GameObject loadingAnmition;
        public Button button;
        public Image background;


        /// <summary>
        /// Stays default, and so invalid, until StartDownload assigns it, so Update does nothing
        /// before a click.
        /// </summary>
        public UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle dependenciesHandle;


        VirtualizingTreeViewItemDataBindingArgs item;
        public void StartDownload()
        {
            dependenciesHandle = AssetsManager.Instance.DependenciesAssetHandle(item.Item as AssetScriptableObjectBase);
            loadingAnmition.SetActive(true);
            button.gameObject.SetActive(false);
        }

        public void Init(VirtualizingTreeViewItemDataBindingArgs arg)
        {
            item = arg;
            // Resetting it when Init runs again stops Update from polling the handle left by an
            // earlier row.
            dependenciesHandle = default(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle);
            // EndDownload unlocks the row again through the presenter's VirtualizingTreeViewItem.
            item.CanSelect = false;
            button.gameObject.SetActive(true);
            background.gameObject.SetActive(true);
            loadingAnmition.gameObject.SetActive(false);
            StartCoroutine(LoadRoutine(arg));
        }

        IEnumerator LoadRoutine(VirtualizingTreeViewItemDataBindingArgs arg)
        {
            
            UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<long> temp = AssetsManager.Instance.GetDownloadSizeHandle<GameObject>((item.Item as AssetScriptableObjectBase).assetPath);
            yield return temp;
            // With nothing to download, the controls are removed without waiting for a click.
            if (temp.Result> 0)
            {
                button.onClick.AddListener(StartDownload);
            }
            else
            {
                EndDownload();
            }
        }

        void Update()
        {
            if (dependenciesHandle.IsValid())
            {
                float percent = dependenciesHandle.GetDownloadStatus().Percent;
                // Completion is checked only once the percent reaches 1.
                if (percent < 1f)
                {
                    Debug.Log(percent);
                    return;
                }
                if (dependenciesHandle.GetDownloadStatus().IsDone)
                {
                    EndDownload();
                }
            }
        }

        public void EndDownload()
        {
            
            item.ItemPresenter.GetComponent<VirtualizingTreeViewItem>().CanSelect = true;
            loadingAnmition.SetActive(false);
            button.gameObject.SetActive(false);
            background.gameObject.SetActive(false);
        }

    }

}
