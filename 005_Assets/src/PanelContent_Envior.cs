/*
 * Sets up an environment settings panel. On Start, each editor widget whose own GameObject is
 * active gets its range or option list, a binding to one property of the EnviorSettings singleton
 * (passed twice to Init), a localized caption and an icon code. Widgets that are not active are
 * skipped entirely and keep whatever state they had. Update handles the end of an adjustment: when
 * the left mouse button is released while isAdjusting is set, it turns back on the volume effects
 * whose flags are set and clears isAdjusting. base.Start runs only after all of this
 * configuration.
 */
using Battlehub.RTEditor;
using Battlehub.Utils;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class PanelContent_Envior : PanelContentBase
    {
        /// <summary>
        /// Editor widgets, one per setting. Each is configured in Start only when its activeSelf is
        /// true; activeSelf reads the object's own flag and ignores whether its parents are active.
        /// </summary>
        public RangeEditorWithIcon timeOfDay;
        public RangeEditorWithIcon snow;
        public RangeEditorWithIcon rain;
        public RangeEditorWithIcon wind;
        public RangeEditorWithIcon seasons;
        public RangeEditorWithIcon Longitude;
        public RangeEditorWithIcon Latitude;
        public RangeEditorWithIcon cloudSpeed;
        public OptionsEditorWithIcon presetDropdown;
        public OptionsEditorWithIconAndImage cloudPresetDropdown;

        /// <summary>
        /// These flags tell Update which volume effects to restore when an adjustment ends. Update
        /// reads them but never changes them; it only resets isAdjusting to false.
        /// </summary>
        bool globalIlluminationWasEnabled;
        bool screenSpaceReflectionWasEnabled;
        bool isAdjusting;

        void Update()
        {
            // GetMouseButtonUp(0) is true only on the frame the left button is released. Clearing
            // isAdjusting inside the block makes the restore run once per adjustment, not on every
            // later click.
            if (Input.GetMouseButtonUp(0) && isAdjusting)
            {
                if (globalIlluminationWasEnabled)
                {
                    // The effect is switched on by writing the integer 1. An effect whose flag is
                    // false is left in its current state.
                    VolumeManager.Instance.GlobalIlluminationEnabled = 1;
                }
                if (screenSpaceReflectionWasEnabled)
                {
                    VolumeManager.Instance.ScreenSpaceReflectionEnabled = 1;
                }
                isAdjusting = false;
            }
        }

        protected override void Start()
        {
            if (presetDropdown.gameObject.activeSelf)
            {
                // Eighteen fixed city entries. Each has a localized caption and null as its second
                // argument. The entries keep this array order in presetDropdown.Options.
                RangeOptions.Option[] options = new RangeOptions.Option[]
                {
                     new RangeOptions.Option(LocalizationExtensions.Localize("Beijing", null),null) ,
                     new RangeOptions.Option(LocalizationExtensions.Localize("Hangzhou", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Chengdu", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Lhasa", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Hong Kong", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Tokyo", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("New York", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Los Angeles", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Moscow", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Roma", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("London", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Paris", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Berlin", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Sydney", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Cairo", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Rio de Janeiro", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Brasilia", null),null),
                     new RangeOptions.Option(LocalizationExtensions.Localize("Mumbai", null),null)
                };
                // Throughout Start, each widget gets its Options, or its Min and Max, before Init
                // is called.
                presetDropdown.Options = options;
                // The lambda names the LocationPreset property to bind, so no property-name string
                // is needed. "City Preset" is localized the same way as the option captions.
                presetDropdown.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.LocationPreset), null, LocalizationExtensions.Localize("City Preset", null), null, null, null, true, null, null, null, null, null, null);
                presetDropdown.SetIcon("f857");
            }
            if (cloudPresetDropdown.gameObject.activeSelf)
            {
                // One option and one preview are built per cloud preset, at the same index, so
                // sprite i belongs to caption i. An empty cloudPresets array gives an empty
                // dropdown.
                Sim_UniversalCloudLayer[] presets = EnviorSettings.Instance.cloudPresets;
                RangeOptions.Option[] options = new RangeOptions.Option[presets.Length];
                Sprite[] previews = new Sprite[presets.Length];
                for (int i = 0; i < options.Length; i++)
                {
                    // Each caption is the localized name of the preset's universalCloud object.
                    options[i] = new RangeOptions.Option(LocalizationExtensions.Localize(presets[i].universalCloud.name, null), null);
                    previews[i] = presets[i].preview;
                }
                cloudPresetDropdown.Options = options;
                cloudPresetDropdown.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.CloudPreset), null, LocalizationExtensions.Localize("Cloud Preset", null), null, null, null, true, null, null, null, null, null, null);
                // The preview sprites are supplied after Init, as an array parallel to the
                // options.
                cloudPresetDropdown.InitSprites(previews);
                cloudPresetDropdown.SetIcon("f744");
            }
            if (Longitude.gameObject.activeSelf)
            {
                // Longitude is limited to -180..180, and latitude below to -90..90. Both bound
                // editors use the same icon code, "e01f".
                Longitude.Min = -180;
                Longitude.Max = 180;
                Longitude.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.Longitude), null, LocalizationExtensions.Localize("Longitude", null), null, null, null, true, null, null, null, null, null, null);
                Longitude.SetIcon("e01f");
            }
            if (Latitude.gameObject.activeSelf)
            {
                Latitude.Min = -90;
                Latitude.Max = 90;
                Latitude.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.Latitude), null, LocalizationExtensions.Localize("Latitude", null), null, null, null, true, null, null, null, null, null, null);
                Latitude.SetIcon("e01f");
            }
            if (timeOfDay.gameObject.activeSelf)
            {
                // Time of day ranges from 0.001 to 0.999, so the slider can never set exactly 0 or
                // 1.
                timeOfDay.Min = 0.001f;
                timeOfDay.Max = 0.999f;
                timeOfDay.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.TimeOfDay), null, LocalizationExtensions.Localize("Time of Day", null), null, null, null, true, null, null, null, null, null, null);
                timeOfDay.SetIcon("f017");
            }
            if (wind.gameObject.activeSelf)
            {
                // Wind, snow and rain all use a 0..1 range.
                wind.Min = 0;
                wind.Max = 1f;
                wind.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.WindPower), null, LocalizationExtensions.Localize("Wind Strength", null), null, null, null, true, null, null, null, null, null, null);
                wind.SetIcon("f72e");
            }
            if (snow.gameObject.activeSelf)
            {
                snow.Min = 0;
                snow.Max = 1;
                snow.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.SnowIntensity), null, LocalizationExtensions.Localize("Snow Strength", null), null, null, null, true, null, null, null, null, null, null);
                snow.SetIcon("f2dc");
            }
            if (cloudSpeed.gameObject.activeSelf)
            {
                // Cloud speed uses 1..100, unlike the 0..1 weather ranges. Its lowest value is 1,
                // so the slider cannot set it to zero.
                cloudSpeed.Min = 1;
                cloudSpeed.Max = 100;
                cloudSpeed.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.CloudSpeed), null, LocalizationExtensions.Localize("Cloud Speed", null), null, null, null, true, null, null, null, null, null, null);
                cloudSpeed.SetIcon("f0c2");
            }
            if (rain.gameObject.activeSelf)
            {
                rain.Min = 0;
                rain.Max = 1f;
                rain.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.RainIntensity), null, LocalizationExtensions.Localize("Rain Strength", null), null, null, null, true, null, null, null, null, null, null);
                rain.SetIcon("f73d");
            }
            if (seasons.gameObject.activeSelf)
            {
                seasons.Min = 0;
                // Season level ranges from 0 to 4.
                seasons.Max = 4;
                seasons.Init(EnviorSettings.Instance, EnviorSettings.Instance, Strong.PropertyInfo((EnviorSettings x) => x.SeasonLevel), null, LocalizationExtensions.Localize("Season", null), null, null, null, true, null, null, null, null, null, null);
                seasons.SetIcon("f6f6");
            }
            // Base start-up runs last, after every active editor has been configured and bound.
            base.Start();
        }
    }
}
