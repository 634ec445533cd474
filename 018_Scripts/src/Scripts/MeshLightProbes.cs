/*
 * Records whether a mesh renderer uses light probes and marks itself dirty when that changes; it
 * contributes 0 to the hash and needs no rebuild.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Mesh light probes
    /// </summary>
    public class MeshLightProbes : MeshProperty
    {
        /// <summary>
        /// Whether the renderer samples light probes
        /// </summary>
        public bool SampleLightProbes
        {
            get => _sampleLightProbes;
            set
            {
                if (value != _sampleLightProbes)
                {
                    _sampleLightProbes = value;
                    SetDirty();
                }
            }
        }
        private bool _sampleLightProbes;
        public override bool RequiresRebuild => false;
        public override int Hash => 0;
        public override void Dispose() { }

        public override void Refresh(TerrainDetail terrainDetail, UnityEngine.MeshRenderer meshRenderer, TerrainDetail.Settings settings)
        {
            IsDirty = false;
            // Every probe usage mode other than Off counts as sampling, so BlendProbes and
            // UseProxyVolume both give true.
            SampleLightProbes = meshRenderer.lightProbeUsage != LightProbeUsage.Off;
        }
    }
}
