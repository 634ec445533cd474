/*
 * Base for detail settings: subclass setters call SetDirty when a value changes, and Refresh
 * clears IsDirty before reloading from the prototype.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
#pragma warning disable 1591
    public abstract class DetailProperty : IDisposable, IDetailProperty
    {
        public bool IsDirty { get; protected set; }
        public abstract bool RequiresRebuild { get; }

        public abstract void Dispose();

        public abstract void Refresh(DetailPrototype prototype, GameObject gameObject);

        protected void SetDirty()
        {
            IsDirty = true;
        }
    }
#pragma warning restore 1591
}
