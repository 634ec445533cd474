/*
 * Starts a runtime import automatically in player builds when a folder name was given on the
 * command line. In the editor, or when no folder name is set, nothing happens.
 */
using UnityEngine;
using WelmeTor.UnityApp.Bridge;
using WelmeTor.UnityApp.Common;

namespace WelmeTor.UnityApp.Bridge
{
    [RequireComponent(typeof(BridgeRuntimeImporter))]
    public class WelmeTorModelImporter : MonoBehaviour
    {
        private async void Awake()
        {
            if (Application.isEditor)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(CommandLineArgs.FolderName))
            {
                return;
            }

            // Awake returns at the first await. Other components' Awake and Start can run before
            // the import completes.
            await GetComponent<BridgeRuntimeImporter>()
                .Import(CommandLineArgs.FolderName);
        }
    }
}
