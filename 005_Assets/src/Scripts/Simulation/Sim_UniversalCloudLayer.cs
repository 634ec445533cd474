/*
 * Asset pairing an Expanse UniversalCloudLayer with a preview sprite, creatable from the WelmeTor
 * asset-library menu.
 */
using Expanse;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace WelmeTor.UnityApp.Simulation
{
    [CreateAssetMenu(fileName = "Sim_UniversalCloudLayer", menuName = "WelmeTor/AssetsLibrary/Universal CloudLayer")]
    [System.Serializable]
    public class Sim_UniversalCloudLayer : ScriptableObject
    {
        public UniversalCloudLayer universalCloud;
        public Sprite preview;
    }
}
