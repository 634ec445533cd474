/*
 * Connects the begin, progress and end events of the importer on this object to the loading
 * screen. Begin opens it, and progress sets a fixed label with the current fraction. End refocuses
 * the scene on user assets and then closes the screen.
 */
using UnityEngine;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// Bridge import fires events which hook in here to handle
    /// opening/closing of the loading screen.
    /// </summary>
    [RequireComponent(typeof(BridgeRuntimeImporter))]
    public class BridgeImportEvents : MonoBehaviour
    {
        //---------------------------------------------------------------------
        private void OnImportProgress(float _Progress)
        {
            LoadingManager.Instance.SetProgress("Loading...",_Progress);
        }

        //---------------------------------------------------------------------
        private void OnImportBegin()
        {
            LoadingManager.Instance.Open();
        }

        //---------------------------------------------------------------------
        private void OnImportEnd()
        {
            Sim_SceneComponentInput sim = FindObjectOfType<Sim_SceneComponentInput>();
            // With no Sim_SceneComponentInput in the scene, the focus step is skipped, but the
            // loading screen still closes.
            if (sim != null)
            {
                sim.SceneComponent.FocusUserAssetsContainer();
            }
            LoadingManager.Instance.Close();
        }

        //---------------------------------------------------------------------
        private void Awake()
        {
            // RequireComponent keeps the importer on this object, so this lookup does not return
            // null.
            BridgeRuntimeImporter importer = GetComponent<BridgeRuntimeImporter>();
            importer.OnImportBegin.AddListener(OnImportBegin);
            importer.OnImportProgress.AddListener(OnImportProgress);
            importer.OnImportEnd.AddListener(OnImportEnd);
        }
    }
}
