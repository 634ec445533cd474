/*
 * Empty MonoBehaviour whose Start does nothing when the component is attached.
 */
using UMod;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

using WelmeTor.UnityApp.AssetsLibrary;

namespace WelmeTor.UnityApp.Simulation
{
    public class AssetsTest : MonoBehaviour
    {
        private void Start()
        {
        }
    }
}
