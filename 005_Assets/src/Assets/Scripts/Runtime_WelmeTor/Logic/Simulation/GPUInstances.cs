/*
 * Bundles an asset template with an array of bridge mesh instances in one serializable value; the
 * constructor stores both references as given.
 */
using System;
using WelmeTor.UnityApp.AssetsLibrary;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Simulation {
    [Serializable]
    public struct GPUInstances {
        public AssetObjectTemplate template;
        public BridgeMeshInstance[] meshInstanceInfos;

        public GPUInstances(AssetObjectTemplate template, BridgeMeshInstance[] meshInstanceInfos) {
            this.template = template;
            this.meshInstanceInfos = meshInstanceInfos;
        }
    }
}
