/*
 * Serializable holder pairing a root Transform with a prefab.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    [Serializable]
    public class TestMap
    {
        public Transform root;
        public GameObject prefab;
    }
}
