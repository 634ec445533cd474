/*
 * Base for per-LOD settings: subclass setters mark the property dirty on a change, and Refresh
 * clears IsDirty before reading the LOD again.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
#pragma warning disable 1591
    public abstract class LodProperty : IDisposable, ILodProperty
    {
        public bool IsDirty { get; protected set; }
        public abstract bool RequiresRebuild { get; }

        public abstract void Dispose();

        public abstract void Refresh(TerrainDetail terrainDetail, UnityEngine.LOD lod);

        protected void SetDirty()
        {
            IsDirty = true;
        }
    }
#pragma warning restore 1591
}
