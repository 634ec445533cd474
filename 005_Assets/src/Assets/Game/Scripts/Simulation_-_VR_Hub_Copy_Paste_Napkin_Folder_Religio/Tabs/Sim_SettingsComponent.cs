/*
 * Stores simulation UI settings in PlayerPrefs and applies the chosen theme to the runtime
 * editor's appearance. Awake loads every ThemeAsset under the Resources folder UIThemes, registers
 * this object as the ISettingsComponent service and applies the stored theme. Changing the theme
 * index or the error level writes the value and then applies the theme again.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.UIControls;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// An execution order of -1 runs Awake before scripts at the default order 0, so the IOC
    /// registration is in place when those scripts resolve ISettingsComponent.
    /// </summary>
    [DefaultExecutionOrder(-1)]
    public class Sim_SettingsComponent : MonoBehaviour, ISettingsComponent
    {
        /// <summary>
        /// Prefix for every PlayerPrefs key, e.g. SelectedThemeIndex is stored as
        /// SimulationSettings.SelectedThemeIndex.
        /// </summary>
        private const string path = "SimulationSettings.";
        public ThemeAsset[] Themes;
        private void Awake()
        {
            Themes = Resources.LoadAll<ThemeAsset>("UIThemes");
            IOC.Register<ISettingsComponent>(this);
            ApplyTheme();
        }

        public int SelectedThemeIndex
        {
            // Returns 0, the first loaded theme, when no value has been stored yet.
            get => GetInt(nameof(SelectedThemeIndex), 0);
            set
            {
                SetInt(nameof(SelectedThemeIndex), value);
                ApplyTheme();
            }
        }

        public event PropertyChangedEventHandler<float> ScalarSettingChanged;

        public event PropertyChangedEventHandler<ThemeAsset> ThemeChanged;

        public event PropertyChangedEventHandler<GameObjectsAsset> ObjectsChanged;

        public event System.EventHandler SettingsChanged;
        public event System.Action UIScaleEdited;


        private int GetInt(string key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(path + key, defaultValue);
        }

        private void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(path + key, value);
        }

        public void SetErrorLevel(int value)
        {
            SetInt("Error", value);
            ApplyTheme();
        }

        private void ApplyTheme()
        {
            var themeIndex = SelectedThemeIndex;
            if (Themes != null)
            {
                // An index outside the loaded array, e.g. 3 when three themes were loaded, leaves
                // the current appearance unchanged.
                if (themeIndex >= 0 && themeIndex < Themes.Length)
                {
                    IRTEAppearance appearance = IOC.Resolve<IRTEAppearance>();
                    appearance.Colors = Themes[themeIndex].Colors;
                    appearance.CursorSettings = Themes[themeIndex].Cursors;
                }
            }
        }
    }
}
