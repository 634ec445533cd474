/*
 * Serializable pair that maps a PM code to an asset code.
 */
using System;

namespace WelmeTor.UnityApp.Simulation
{
    [Serializable]
    public struct PMAssetMap
    {
        public string PMCode;
        public string AssetCode;
    }
}
