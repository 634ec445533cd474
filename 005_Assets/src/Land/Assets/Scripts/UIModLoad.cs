using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UMod.Example
{
    public class UIModLoad : MonoBehaviour
    {
        /// <summary>
        /// The loaded mod
        /// </summary>
        private ModHost loadedMod;

        /// <summary>
        /// The Unity EventSystem that is kept alive together with this object
        /// </summary>
        public EventSystem eventSystem;

        /// <summary>
        /// The input for the mod directory
        /// </summary>
        public InputField directoryInput;

        /// <summary>
        /// The input for the mod name
        /// </summary>
        public InputField nameInput;

        /// <summary>
        /// The button to load
        /// </summary>
        public Button load;

        /// <summary>
        /// The button to unload
        /// </summary>
        public Button unload;

        /// <summary>
        /// Keep this GameObject alive between levels
        /// </summary>
        public bool persistent = true;

        /// <summary>
        /// When load is pressed the mod at the entered directory and name will be loaded.
        /// </summary>
        public void OnLoadClicked()
        {
            // Saved under the same keys that Start reads back, so the inputs are restored next
            // session.
            PlayerPrefs.SetString("umod.example.loaddirectory", directoryInput.text);
            PlayerPrefs.SetString("umod.example.loadname", nameInput.text);

            // Disabled before loading so a second click cannot start another load; it is
            // re-enabled only when the load fails.
            load.interactable = false;

            loadedMod = Mod.Load(GetModUri(), true);
            if (loadedMod.IsModLoaded)
                unload.interactable = true;
            else
                load.interactable = true;
        }

        /// <summary>
        /// When unload is pressed the UnloadMod method will be ran.
        /// </summary>
        public void OnUnloadClicked()
        {
            // Clicking unload before any load has nothing to unload, but the buttons are still
            // reset.
            if (loadedMod != null)
                loadedMod.UnloadMod(true);
            load.interactable = true;
            unload.interactable = false;
        }

        /// <summary>
        /// When run it will initialize everything correctly.
        /// This method is intended to be ran from the scene.
        /// </summary>
        private void Start()
        {
            if (persistent)
            {
                // Keep everything alive between levels
                DontDestroyOnLoad(gameObject);
                // The EventSystem must survive too, or this UI would outlive a level change
                // without receiving input.
                DontDestroyOnLoad(eventSystem.gameObject);
            }

            // Get the default state of the mod directory and name
            if (PlayerPrefs.HasKey("umod.example.loaddirectory"))
            {
                // Only the directory key is checked; a missing name key reads back as an empty
                // string.
                directoryInput.text = PlayerPrefs.GetString("umod.example.loaddirectory");
                nameInput.text = PlayerPrefs.GetString("umod.example.loadname");
            }

            // Set the default mod directory
            if (string.IsNullOrEmpty(directoryInput.text))
                directoryInput.text = $"{Application.persistentDataPath}/Mods";
        }

        private Uri GetModUri()
        {
            // Returns null when either field is empty.
            if (string.IsNullOrEmpty(directoryInput.text) || string.IsNullOrEmpty(nameInput.text))
                return null;

            // The combined path must be absolute for the Uri constructor, e.g. ".../Mods" plus
            // "MyMod" gives ".../Mods/MyMod".
            return new Uri(Path.Combine(directoryInput.text, nameInput.text));
        }
    }
}
