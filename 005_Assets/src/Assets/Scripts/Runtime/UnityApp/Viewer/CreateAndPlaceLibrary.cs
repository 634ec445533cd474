using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    // The object library that CreateAndPlace places from: its items by name ("Folder/Name"), the prefabs of their
    // variations by "Folder/Name/index", and one child folder per library folder.
    public class CreateAndPlaceLibrary : MonoBehaviour
    {
        public static CreateAndPlaceLibrary Instance;
        public readonly Dictionary<string, ObjectLibraryItem> Library = new Dictionary<string, ObjectLibraryItem>();
        public readonly Dictionary<string, GameObject> PrefabLibrary = new Dictionary<string, GameObject>();

        private void Awake()
        {
            Instance = this;
        }
    }
}
