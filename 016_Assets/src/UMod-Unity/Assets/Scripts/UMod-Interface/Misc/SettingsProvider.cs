using System;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Every available mod setting will have an instance of this interface.
    /// </summary>
    public interface IModSetting
    {
        /// <summary>
        /// Setting name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Setting type.
        /// </summary>
        ModSettingType Type { get; }

        /// <summary>
        /// Retrieve the underline boolean value under this setting.
        /// </summary>
        bool GetBoolValue(bool fallbackValue = false);

        /// <summary>
        /// Retrieve the underline integer value under this setting.
        /// </summary>
        int GetIntValue(int fallbackValue = 0);

        /// <summary>
        /// Retrieve the underline float value under this setting.
        /// </summary>
        float GetFloatValue(float fallbackValue = 0f);

        /// <summary>
        /// Retrieve the underline string value under this setting.
        /// </summary>
        string GetStringValue(string fallbackValue = "");
    }

    /// <summary>
    /// Retrieve mod setting values provided by the mod host set by authorities such as the UMod Launcher.
    /// </summary>
    public interface IModSettings
    {
        /// <summary>
        /// Total number of settings that are available.
        /// </summary>
        int SettingsCount { get; }

        /// <summary>
        /// if this is false then the mod doesn't expose any settings.
        /// </summary>
        bool HasSettings { get; }

        /// <summary>
        /// Retrieve all settings.
        /// </summary>
        IModSetting[] FindAll();

        /// <summary>
        /// Retrieve all setting filtered by their value type.
        /// </summary>
        IModSetting[] FindAll(ModSettingType type);

        /// <summary>
        /// Retrieve a specific setting by name.
        /// </summary>
        IModSetting Find(string settingName);

        /// <summary>
        /// Retrieve a specific setting by name that has a defined value type.
        /// </summary>
        IModSetting Find(string settingName, ModSettingType type);

        /// <summary>
        /// Check if a the the named setting exists.
        /// </summary>
        bool Exists(string settingName);

        /// <summary>
        /// Check if a the the named setting exists with a defined value type.
        /// </summary>
        bool Exists(string settingName, ModSettingType type);
    }
}
