/*
 * Shared context and base class for the importers: the context carries the bridge and callbacks
 * for reporting created assets and GameObjects, and Importer subclasses get an optional OnInit and
 * OnFinish around each Import call.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    public class ImporterContext
    {
        public Bridge bridge;
        /// <summary>
        /// No-op defaults let callers invoke these callbacks without checking for null.
        /// </summary>
        public Action<UnityEngine.Object> importedAsset = (UnityEngine.Object o) => {};
        public Action<GameObject> importedGameObject = (GameObject o) => {};
    }

    public abstract class Importer<T> : ScriptableObject
        where T : ImporterContext
    {
        public abstract bool Import(T ctx);
        public virtual void OnInit(T ctx) {}
        public virtual void OnFinish(T ctx) {}
    }
}
