/*
 * Records other GameObjects that a mod object depends on and relinks them on demand.
 * PreRelinkDependencies and RelinkDependencies each run at most once per component and pass false
 * for the flags that LinkAnchor passes as true. AddDependency ignores duplicates, and
 * GetDependenciesForObject adds the component when it is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker
{
    [Serializable, ModDontCompile]
    internal sealed class LinkDependencies : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject>    dependencies    = new List<GameObject>();
        private bool                preRelinked     = false;
        private bool                relinked        = false;

        public void PreRelinkDependencies()
        {
            // The flags are not serialized, so each loaded instance relinks its dependencies once.
            if(preRelinked) return;
            foreach(var go in dependencies)
                ModLinker.PreRelinkModObject(go, false);
            preRelinked = true;
        }

        public void RelinkDependencies()
        {
            if (relinked) return;
            foreach (var go in dependencies)
                ModLinker.RelinkModObject(go, false, false);
            relinked = true;
        }

        public void AddDependency(GameObject go)
        {
            if (!dependencies.Contains(go))
                dependencies.Add(go);
        }

        public static LinkDependencies GetDependenciesForObject(GameObject target)
        {
            LinkDependencies dependencies = target.GetComponent<LinkDependencies>();
            if (dependencies == null) dependencies = target.AddComponent<LinkDependencies>();
            return dependencies;
        }
    }
}
