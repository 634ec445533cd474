/*
 * Binds the graphics panel's dropdowns, sliders and toggles to properties of the volume manager
 * and the environment settings. It also keeps two preset lists: colour presets (temperature,
 * saturation, contrast, post exposure) and quality presets (anti-aliasing, GI, SSR, GI quality,
 * shadow level and distance). On startup the live volume values become a Default colour preset at
 * index 0, and a Custom entry is appended to each list, so Custom is always the last element.
 * Selecting a preset applies it and writes both Custom entries and both selected indices to
 * graphicSettings.json in the project directory, which the next startup reads back. Editing the
 * GI, SSR, shadow distance or colour controls copies the live values into Custom, overrides the
 * edited field and switches the selection to Custom.
 */
using Battlehub.RTEditor;
using Battlehub.RTCommon;
using Battlehub.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace WelmeTor.UnityApp.Simulation
{
    public class PanelContent_Graphic : PanelContentBase
    {
        //Dropdown
        public OptionsEditorWithIcon graphicPresetDropdown;
        public OptionsEditorWithIcon qualityPresetDropdown;

        public OptionsEditorWithIcon renderStyle_Dropdown;
        public OptionsEditorWithIcon dlss_Dropdown;

        public OptionsEditorWithIcon gi_Dropdown;
        public OptionsEditorWithIcon ssr_Dropdown;
        public OptionsEditorWithIcon giQuality_Dropdown;
        public OptionsEditorWithIcon shadowDropdown;

        public RangeEditorWithIcon shadow_Slider;
        public RangeEditorWithIcon temp_Slider;
        public RangeEditorWithIcon saturate_Slider;
        public RangeEditorWithIcon contrast_Slider;
        public RangeEditorWithIcon postExposure_Slider;
        public BoolEditorWithIcon effect;
        public BoolEditorWithIcon screenEffect;

        /// <summary>
        /// Quality presets from the inspector. Awake appends a Custom entry, and every edit
        /// callback, the save and the load treat the last element as that Custom entry.
        /// </summary>
        public List<GraphicQuality> graphicQualities;
        /// <summary>
        /// Colour presets from the inspector. Awake overwrites element 0 with the live values, so
        /// the list must not be empty, and appends Custom as the last element.
        /// </summary>
        public List<GraphicData> graphicDatas;
        public GraphicData customGraphicData;
        VolumeManager volumeManager;
        public Color disableColor;

        /// <summary>
        /// Selected index into graphicDatas, assigned only in ApplyAGraphicData.
        /// </summary>
        int currentGraphicDataPresetIndex;
        /// <summary>
        /// Selected index into graphicQualities. It starts at 2 and is assigned only in
        /// ApplyAGraphicQuality.
        /// </summary>
        int currentGraphicQualityPresetIndex = 2;

        /// <summary>
        /// Bound to graphicPresetDropdown. Setting it applies the colour preset at that index and
        /// then writes the settings file, so every selection is persisted at once. There is no
        /// range check, so an index outside graphicDatas throws.
        /// </summary>
        public int GraphicPresetIndex
        {
            get
            {
                return currentGraphicDataPresetIndex;
            }
            set
            {
                ApplyAGraphicData(value);
                SaveCurrentSettings();
            }
        }

        /// <summary>
        /// Bound to qualityPresetDropdown. It follows the same apply-then-save sequence as
        /// GraphicPresetIndex, indexing graphicQualities.
        /// </summary>
        public int QualityPresetIndex
        {
            get
            {
                return currentGraphicQualityPresetIndex;
            }
            set
            {
                ApplyAGraphicQuality(value);
                SaveCurrentSettings();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Registers this panel with the IOC container so other code can resolve it.
            IOC.Register(this);

            volumeManager = VolumeManager.Instance;

            // Snapshot of the volume's colour values, taken before any preset is applied. It
            // becomes the Default preset in slot 0, replacing whatever the inspector put there.
            GraphicData defaultData = new GraphicData();
            defaultData.name = "Default";
            GetGraphicData(defaultData);
            graphicDatas[0] = defaultData;

            // Both Custom entries start as copies of the live values, so choosing Custom before
            // any edit reproduces the startup state.
            GraphicData customData = new GraphicData();
            customData.name = "Custom";
            GetGraphicData(customData);


            GraphicQuality customGraphicQuality = new GraphicQuality();
            customGraphicQuality.name = "Custom";
            GetGraphicQuality(customGraphicQuality);

            // Appended after the inspector presets. For example, three inspector colour presets
            // give indices 0 to 2 plus Custom at 3.
            graphicDatas.Add(customData);
            graphicQualities.Add(customGraphicQuality);

            // Saved settings are loaded, or defaults applied, only when the bridge callback
            // instance is present. Otherwise the volume keeps the values it had at startup.
            if (VeldeVoCallback.Instance)
            {
                // Falls back to colour preset 0 and quality preset 2 when the project path is
                // blank or the file cannot be read or applied. The short-circuit skips the file
                // read for a blank path. The fallback calls the Apply methods directly, so it does
                // not write the file.
                if (string.IsNullOrWhiteSpace(VeldeVoCallback.Instance.bridgeVeldeVo.ProjectDirPath) || !TryLoadSettingsFromPath(Path.Combine(VeldeVoCallback.Instance.bridgeVeldeVo.ProjectDirPath, "graphicSettings.json")))
                {
                    ApplyAGraphicData(0);
                    ApplyAGraphicQuality(2);
                }
            }

            Battlehub.RTEditor.RangeOptions.Option[] renderStyle_Options = new RangeOptions.Option[] {
                new RangeOptions.Option(LocalizationExtensions.Localize("Realistic"), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("Sharp"), null)};

            renderStyle_Dropdown.Options = renderStyle_Options;
            renderStyle_Dropdown.Init(volumeManager, volumeManager, Strong.PropertyInfo((VolumeManager x) => x.RenderStyle, null), null, LocalizationExtensions.Localize("Render Style"));
            renderStyle_Dropdown.SetIcon("f8c4");

            // DLSS and the two effect toggles are initialised only when their game objects are
            // active, so an inactive control stays unbound.
            if (dlss_Dropdown.gameObject.activeSelf)
            {
                Battlehub.RTEditor.RangeOptions.Option[] dlss_Options = new RangeOptions.Option[] {
                new RangeOptions.Option(LocalizationExtensions.Localize("Off"), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("On"), null)};

                dlss_Dropdown.Options = dlss_Options;
                dlss_Dropdown.Init(volumeManager, volumeManager, Strong.PropertyInfo((VolumeManager x) => x.DeepLearningSuperSampling, null), null, LocalizationExtensions.Localize("DLSS"));
                dlss_Dropdown.SetIcon("f26c");
            }

            Battlehub.RTEditor.RangeOptions.Option[] shadow_Options = new RangeOptions.Option[] {
                new RangeOptions.Option(LocalizationExtensions.Localize("Low Quality"), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("Normal Quality"), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("High Quality"), null)};

            shadowDropdown.Options = shadow_Options;
            // Shadow quality, render style and DLSS get no change callback, so changing them
            // neither switches the quality preset to Custom nor saves the file.
            shadowDropdown.Init(volumeManager, volumeManager, Strong.PropertyInfo((VolumeManager x) => x.DirectionalShadowLevel, null), null, LocalizationExtensions.Localize("Shadow Quality"));
            shadowDropdown.SetIcon("f749");

            Battlehub.RTEditor.RangeOptions.Option[] ssgi_Options = new RangeOptions.Option[] {
                new RangeOptions.Option(LocalizationExtensions.Localize("Off"), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("On"), null)};

            gi_Dropdown.Options = ssgi_Options;
            gi_Dropdown.Init(volumeManager, volumeManager, Strong.PropertyInfo((VolumeManager x) => x.GlobalIlluminationEnabled, null), null, LocalizationExtensions.Localize("SSGI"));
            // This Init overload takes a change callback as its last argument, which ties the
            // control to the Custom quality preset.
            gi_Dropdown.Init(
                volumeManager,
                volumeManager,
                Strong.PropertyInfo((VolumeManager x) => x.GlobalIlluminationEnabled, null),
                null,
                LocalizationExtensions.Localize("SSGI"),
                null,
                null,
                new PropertyEditorCallback(() =>
                {
                    // Shared quality-callback sequence. It refreshes the Custom entry (the last
                    // element) from the live volume, then overwrites the edited field with the
                    // editor's value. It then selects Custom through QualityPresetIndex, which
                    // reapplies and saves it. Capturing first keeps earlier edits to other fields
                    // in Custom.
                    int index = graphicQualities.Count - 1;
                    var content = graphicQualities[index];
                    GetGraphicQuality(content);
                    content.GiEnabled = gi_Dropdown.GetValue(-1);
                    QualityPresetIndex = index;
                })
                );
            gi_Dropdown.SetIcon("f672");



            Battlehub.RTEditor.RangeOptions.Option[] ssgiQuality_Options = new RangeOptions.Option[] {
                new RangeOptions.Option(LocalizationExtensions.Localize("Low Quality"), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("Normal Quality"), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("High Quality"), null)};

            giQuality_Dropdown.Options = ssgiQuality_Options;
            giQuality_Dropdown.Init(
                volumeManager,
                volumeManager,
                Strong.PropertyInfo((VolumeManager x) => x.GiQuality, null),
                null,
                LocalizationExtensions.Localize("SSGI Quality"),
                null,
                null,
                new PropertyEditorCallback(() =>
                {
                    // Same capture, override and select sequence as the SSGI callback, storing the
                    // GI quality choice.
                    int index = graphicQualities.Count - 1;
                    var content = graphicQualities[index];
                    GetGraphicQuality(content);
                    content.giQuality = giQuality_Dropdown.GetValue(-1); 
                    QualityPresetIndex = index;
                })
                );
            giQuality_Dropdown.SetIcon("f672");


            Battlehub.RTEditor.RangeOptions.Option[] ssr_Options = new RangeOptions.Option[] {
                new RangeOptions.Option(LocalizationExtensions.Localize("Off"), null),
                new RangeOptions.Option(LocalizationExtensions.Localize("On"), null)};

            ssr_Dropdown.Options = ssr_Options;
            ssr_Dropdown.Init(
                volumeManager,
                volumeManager,
                Strong.PropertyInfo((VolumeManager x) => x.ScreenSpaceReflectionEnabled, null),
                null,
                LocalizationExtensions.Localize("SSR"),
                null,
                null,
                new PropertyEditorCallback(() =>
                {
                    // Same sequence, storing the SSR choice in the Custom quality entry.
                    int index = graphicQualities.Count - 1;
                    var content = graphicQualities[index];
                    GetGraphicQuality(content);
                    content.SsrEnabled = ssr_Dropdown.GetValue(-1);
                    QualityPresetIndex = index; 
                })
                );
            ssr_Dropdown.SetIcon("f347");


            // The slider limits shadow distance to 100 to 2000; the bounds are set before Init.
            shadow_Slider.Min = 100f;
            shadow_Slider.Max = 2000f;
            shadow_Slider.Init(volumeManager, Strong.PropertyInfo((VolumeManager x) => x.ShadowDistance, null), LocalizationExtensions.Localize("Shadow Distance"));
            shadow_Slider.Init(
                volumeManager,
                volumeManager,
                Strong.PropertyInfo((VolumeManager x) => x.ShadowDistance, null),
                null,
                LocalizationExtensions.Localize("Shadow Distance"),
                null,
                null,
                new PropertyEditorCallback(() =>
                {
                    int index = graphicQualities.Count - 1;
                    var content = graphicQualities[index];
                    GetGraphicQuality(content);
                    // Same sequence, storing the slider value as the Custom shadow distance.
                    content.shadowDistance = shadow_Slider.GetValue(-1); 
                    QualityPresetIndex = index;
                }))
                ;
            shadow_Slider.SetIcon("f7e5");

            // Slider bounds are taken from the white-balance temperature parameter's own min and
            // max, so the slider range matches that parameter.
            temp_Slider.Min = volumeManager.whiteBalance.temperature.min;
            temp_Slider.Max = volumeManager.whiteBalance.temperature.max;
            temp_Slider.Init(
                volumeManager,
                volumeManager,
                Strong.PropertyInfo((VolumeManager x) => x.Temperature, null),
                null,
                LocalizationExtensions.Localize("Temperature"),
                null,
                null,
                new PropertyEditorCallback(() =>
                    {
                        // Colour controls use the same pattern against graphicDatas. They refresh
                        // the Custom colour entry from the volume and override the edited value.
                        // They then select Custom through GraphicPresetIndex, which applies it and
                        // saves.
                        int index = graphicDatas.Count - 1;
                        GraphicData graphicData = graphicDatas[index];
                        GetGraphicData(graphicData); graphicData.temperature = temp_Slider.GetValue(-1);  GraphicPresetIndex = index;
                    })
                );
            temp_Slider.SetIcon("f769");

            // Post exposure uses a fixed range of -2 to 2 instead of a parameter's bounds.
            postExposure_Slider.Min = -2f;
            postExposure_Slider.Max = 2f;
            postExposure_Slider.Init(
                volumeManager,
                volumeManager,
                Strong.PropertyInfo((VolumeManager x) => x.PostExposure, null),
                null,
                LocalizationExtensions.Localize("Post Exposure"),
                null,
                null,
                new PropertyEditorCallback(() =>
                {
                    int index = graphicDatas.Count - 1;
                    GraphicData graphicData = graphicDatas[index];
                    GetGraphicData(graphicData); graphicData.postExposure = postExposure_Slider.GetValue(-1); GraphicPresetIndex = index;
                })
                );
            postExposure_Slider.SetIcon("f890");

            // Contrast and saturation bounds come from the colour-adjustment parameters' own min
            // and max.
            contrast_Slider.Min = volumeManager.colorAdjustments.contrast.min;
            contrast_Slider.Max = volumeManager.colorAdjustments.contrast.max;
            contrast_Slider.Init(
                volumeManager,
                volumeManager,
                Strong.PropertyInfo((VolumeManager x) => x.Contrast, null),
                null,
                LocalizationExtensions.Localize("Contrast"),
                null,
                null,
                new PropertyEditorCallback(() =>
                {
                    int index = graphicDatas.Count - 1;
                    GraphicData graphicData = graphicDatas[index];
                    GetGraphicData(graphicData); graphicData.contrast = contrast_Slider.GetValue(-1); GraphicPresetIndex = index;
                })
                );
            contrast_Slider.SetIcon("f5c0");


            saturate_Slider.Min = volumeManager.colorAdjustments.saturation.min;
            saturate_Slider.Max = volumeManager.colorAdjustments.saturation.max;
            saturate_Slider.Init(
                volumeManager,
                volumeManager,
                Strong.PropertyInfo((VolumeManager x) => x.Saturation, null),
                null,
                LocalizationExtensions.Localize("Saturate"),
                null,
                null,
                new PropertyEditorCallback(() =>
                {
                    int index = graphicDatas.Count - 1;
                    GraphicData graphicData = graphicDatas[index];
                    GetGraphicData(graphicData); graphicData.saturate = saturate_Slider.GetValue(-1); GraphicPresetIndex = index;
                })
                );
            saturate_Slider.SetIcon("f7e5");

            if (effect.gameObject.activeSelf)
            {
                // The effect toggles bind to EnviorSettings, not the volume manager. They belong
                // to neither preset, so the settings file never stores them.
                effect.Init(EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.EffectsEnabled, null), LocalizationExtensions.Localize("Particle Effect"));
                effect.SetIcon("e036");
            }

            if(screenEffect.gameObject.activeSelf)
            {
                screenEffect.Init(EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.ScreenEffectsEnabled, null), LocalizationExtensions.Localize("Screen Effect"));
                screenEffect.SetIcon("e02c");
            }

            // Labels are built after Custom has been appended, so option i matches graphicDatas[i]
            // and Custom is the last option.
            List<RangeOptions.Option> options = new List<RangeOptions.Option>();
            foreach (var graphicData in graphicDatas)
            {
                options.Add(new RangeOptions.Option(LocalizationExtensions.Localize(graphicData.name), null));
            }
            graphicPresetDropdown.Options = options.ToArray();
            // Binds to this panel's own GraphicPresetIndex, so a dropdown selection goes through
            // the setter that applies and saves.
            graphicPresetDropdown.Init(this, this, Strong.PropertyInfo((PanelContent_Graphic x) => x.GraphicPresetIndex, null), null, LocalizationExtensions.Localize("Graphic Preset"));
            graphicPresetDropdown.SetIcon("f857");

            List<RangeOptions.Option> options2 = new List<RangeOptions.Option>();
            foreach (var graphicQuality in graphicQualities)
            {
                options2.Add(new RangeOptions.Option(LocalizationExtensions.Localize(graphicQuality.name), null));
            }
            qualityPresetDropdown.Options = options2.ToArray();
            qualityPresetDropdown.Init(this, this, Strong.PropertyInfo((PanelContent_Graphic x) => x.QualityPresetIndex, null), null, LocalizationExtensions.Localize("Quality Preset"));
            qualityPresetDropdown.SetIcon("f013");

        }

        /// <summary>
        /// Stores only the two Custom entries and the two selected indices. The inspector presets
        /// are not written, because Awake rebuilds them each startup. Reading the index properties
        /// here has no side effects.
        /// </summary>
        private void SaveCurrentSettings()
        {
            GraphicSettings currentSettings = new GraphicSettings();
            currentSettings.graphicData = graphicDatas[graphicDatas.Count - 1];
            currentSettings.graphicQuality = graphicQualities[graphicQualities.Count - 1];
            currentSettings.graphicType = GraphicPresetIndex;
            currentSettings.qualityType = QualityPresetIndex;
            // Any serialization or file error is caught and ignored, so a failed save leaves the
            // applied settings in place and raises nothing to the caller.
            try
            {
                string jsonFileContent = JsonConvert.SerializeObject(currentSettings);
                // Writes the same path that Awake reads, replacing the previous contents.
                File.WriteAllText(Path.Combine(VeldeVoCallback.Instance.bridgeVeldeVo.ProjectDirPath, "graphicSettings.json"), jsonFileContent);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Stores the index and then applies that quality preset through ApplyPresetVariant. It
        /// does not save, which lets Awake's fallback apply defaults without writing the file.
        /// </summary>
        void ApplyAGraphicQuality(int index)
        {
            currentGraphicQualityPresetIndex = index;
            graphicQualities[currentGraphicQualityPresetIndex].ApplyPresetVariant();
        }

        /// <summary>
        /// Stores the index and then applies that colour preset through ApplyColorVariant, again
        /// without saving.
        /// </summary>
        void ApplyAGraphicData(int index)
        {
            currentGraphicDataPresetIndex = index;
            graphicDatas[currentGraphicDataPresetIndex].ApplyColorVariant();
        }

        /// <summary>
        /// Copies the four live colour values from the volume manager into the given preset,
        /// overwriting those fields. The preset's name is left unchanged.
        /// </summary>
        private void GetGraphicData(GraphicData graphicData)
        {
            graphicData.temperature = volumeManager.Temperature;
            graphicData.saturate = volumeManager.Saturation;
            graphicData.contrast = volumeManager.Contrast;
            graphicData.postExposure = volumeManager.PostExposure;
        }

        /// <summary>
        /// Copies the six live quality values into the given preset. It is used for the startup
        /// snapshot and before each Custom edit.
        /// </summary>
        private void GetGraphicQuality(GraphicQuality graphicQuality)
        {
            graphicQuality.antiAliasingType = volumeManager.AntialiasingToggle;
            graphicQuality.GiEnabled = volumeManager.GlobalIlluminationEnabled;
            graphicQuality.SsrEnabled = volumeManager.ScreenSpaceReflectionEnabled;
            graphicQuality.giQuality = volumeManager.GiQuality;
            graphicQuality.shadowQuality = volumeManager.DirectionalShadowLevel;
            graphicQuality.shadowDistance = volumeManager.ShadowDistance;
        }

        /// <summary>
        /// Reads the saved settings, replaces both Custom entries and selects the saved indices. It
        /// returns false for a missing or unreadable file, a null deserialization result, or any
        /// exception while applying.
        /// </summary>
        public bool TryLoadSettingsFromPath(string filePath)
        {
            try
            {
                // File.ReadAllText throws when the file does not exist, so the catch returns false
                // and a first run falls back to defaults.
                GraphicSettings presetSettings = JsonConvert.DeserializeObject<GraphicSettings>(File.ReadAllText(filePath));
                if (presetSettings != null)
                {
                    GraphicData presetData = presetSettings.graphicData;
                    GraphicQuality presetQuality = presetSettings.graphicQuality;
                    int graphicType = presetSettings.graphicType;
                    int qualityType = presetSettings.qualityType;
                    // Custom is replaced before the index is set, so a saved index that points at
                    // Custom applies the loaded values. A saved index outside the list throws
                    // inside the setter and returns false, yet the Custom entry stays replaced. A
                    // missing graphicData in the JSON leaves null here, and applying it throws
                    // into the same catch.
                    graphicDatas[graphicDatas.Count - 1] = presetData;
                    // Each setter also saves. This first save still writes the current quality
                    // index and the Custom quality captured in Awake. The save after the quality
                    // index is set below writes the loaded quality values.
                    GraphicPresetIndex = graphicType;

                    graphicQualities[graphicQualities.Count - 1] = presetQuality;
                    QualityPresetIndex = qualityType;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
