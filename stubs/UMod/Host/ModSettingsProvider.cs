// Stand-in for the UMod host (UMod runtime): IModSettings over the settings read from a mod's settings resource.
using System;
using UMod.Shared;

namespace UMod
{
    internal sealed class ModSettingsProvider : IModSettings
    {
        private readonly ModSettings settings;

        public ModSettingsProvider(ModSettings settings) { this.settings = settings ?? new ModSettings(); }

        public int SettingsCount => settings.SettingsCount;
        public bool HasSettings => settings.HasSettings;
        public IModSetting[] FindAll() => Array.ConvertAll(settings.FindAll(), Wrap);
        public IModSetting[] FindAll(ModSettingType type) => Array.ConvertAll(settings.FindAll(type), Wrap);
        public IModSetting Find(string settingName) => Wrap(settings.Find(settingName));
        public IModSetting Find(string settingName, ModSettingType type) => Wrap(settings.Find(settingName, type));
        public bool Exists(string settingName) => settings.Exists(settingName);
        public bool Exists(string settingName, ModSettingType type) => settings.Exists(settingName, type);

        private static IModSetting Wrap(ModSetting setting) => setting == null ? null : new Setting(setting);

        private sealed class Setting : IModSetting
        {
            private readonly ModSetting setting;

            public Setting(ModSetting setting) { this.setting = setting; }

            public string Name => setting.Name;
            public ModSettingType Type => setting.Type;
            public bool GetBoolValue(bool fallbackValue = false) => setting.GetBoolValue(fallbackValue);
            public int GetIntValue(int fallbackValue = 0) => setting.GetIntValue(fallbackValue);
            public float GetFloatValue(float fallbackValue = 0f) => setting.GetFloatValue(fallbackValue);
            public string GetStringValue(string fallbackValue = "") => setting.GetStringValue(fallbackValue);
        }
    }
}
