/*
 * A singleton that writes one usage record when a model finishes loading.
 */
using UnityEngine;
using TMPro;

namespace WelmeTor.UnityApp
{
    using WelmeTor.Format.Util;
    using WelmeTor.Integration.Unity;

    public class UtilizationsTrackerManager : MonoBehaviour
    {
        public static UtilizationsTrackerManager Instance;

        private void Awake()
        {
            // A second copy removes only its own component and leaves the first as Instance.
            if (Instance != null)
            {
                DestroyImmediate(this);
                return;
            }

            Instance = this;
        }

        public void LoadingIsDone(string path, float time)
        {
            var name = GlobalData.Manifest.FileName;
            // The load time is rounded up to whole seconds, so 12.2 becomes 13.
            var duration = (uint)Mathf.Ceil(time);
            var size = BIMManager.Instance.GetFileSize();
            var isVR = XRDeviceManager.HasXR();
            // Nothing is written for a local backend, and the version tag gets an (SA) suffix in
            // standalone mode.
            if (Settings.GetBackendData(GlobalData.Options.FolderName).Env != BackendData.EnvironmentType.Local)
                Utilizations.Write(Utilizations.SourceType.Standalone, (int)duration, name, (int)size, isVR, "v" + Application.version + (GlobalData.Options.IsStandalone ? "(SA)" : ""));
        }
    }
}
