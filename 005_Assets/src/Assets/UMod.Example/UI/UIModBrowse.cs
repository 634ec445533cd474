/*
 * Lists the mods found in the Mods folder under the game's data path and loads the one the user
 * picks. Start optionally keeps this object and the event system alive across scene loads, clears
 * the selection, then rebuilds the list. Each list entry's click looks the mod up again by its
 * displayed name and selects it, which enables the load button. OnLoadClicked then loads the
 * selected mod from the same directory.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using UMod;
using System.Runtime.CompilerServices;
using System;

namespace UMod.Example
{
    public class UIModBrowse : MonoBehaviour
    {
        public EventSystem eventSystem;
        public Button loadButton;

        public GameObject list;
        public GameObject uiPrefab;

        private IModInfo selected = null;

        public bool persistent = true;

        void CreateElement(GameObject parent, IModInfo modInfo)
        {
            var gameObject = Instantiate(uiPrefab);
            gameObject.transform.SetParent(parent.transform, false);
            var element = gameObject.GetComponent<UIModElement>();
            // The entry reports clicks back here, where the mod is looked up and selected.
            element.OnClicked += OnModElementClicked;
            element.ModName = modInfo.NameInfo.ModName;
            element.VersionDisplay = modInfo.NameInfo.ModVersion;
            string text = Mod.DefaultDirectory.GetModPath(modInfo.NameInfo.ModName).ToString();
            // Removes the data path plus its slash, so the path shows relative to the data folder;
            // a path outside that folder is shown unchanged.
            text = text.Replace(Application.dataPath + "/","");
            element.PathDisplay = text;
        }

        void OnModElementClicked(UIModElement element)
        {
            // The entry's name label is the lookup key, so it must match the name written in
            // CreateElement.
            IModInfo imod = Mod.DefaultDirectory.GetMod(element.ModName);
            SelectMod(imod);

        }

        void UpdateList()
        {
            foreach (Transform item in list.transform)
            {
                Destroy(item.gameObject);
            }

            // The directory is replaced on each refresh, and later lookups by name use it.
            Mod.DefaultDirectory = new ModDirectory(Application.dataPath + "/Mods");

            foreach (IModInfo item in Mod.DefaultDirectory.GetMods())
            {
                CreateElement(list, item);
            }
        }

        void SelectMod(IModInfo modInfo)
        {
            selected = modInfo;

            // Passing null, as Start does, disables loading until an entry is clicked.
            loadButton.interactable = selected != null;

            if (selected != null)
            {
                Debug.Log(selected.NameInfo.ModName);
            }

        }

        public void OnLoadClicked()
        {
            if (selected != null)
            {
                Mod.Load(Mod.DefaultDirectory.GetModPath(selected.NameInfo.ModName), true);
            }
        }

        public void Start()
        {
            if (persistent)
            {
                DontDestroyOnLoad(gameObject);
                DontDestroyOnLoad(eventSystem.gameObject);
            }

            SelectMod(null);

            UpdateList();
        }
    }
}
