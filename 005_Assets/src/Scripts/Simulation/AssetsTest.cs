using UMod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

using WelmeTor.UnityApp.Cameras;
using WelmeTor.UnityApp.NetCode.ModHandlers;
using WelmeTor.UnityApp.AssetsLibrary;
using WelmeTor.UnityApp.VisualEffects;
using PlayerCamera = WelmeTor.UnityApp.Cameras.PlayerCamera;

namespace WelmeTor.UnityApp.Simulation
{
    public class AssetsTest : MonoBehaviour
    {
        private void Start()
        {
        }
    }
}
