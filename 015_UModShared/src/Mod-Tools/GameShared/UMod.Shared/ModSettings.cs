/*
 * Models named mod settings, each carrying one value of type bool, int, float or string, plus a
 * collection that looks them up and moves them through a binary stream. ModSettings writes a count
 * and then each ModSetting in list order. Each ModSetting writes its name, its type as an Int32
 * and then only the value for that type. Reading follows the same order and appends each setting
 * to the list, which in the shown code is the only place settings are added.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace UMod.Shared
{
    internal sealed class ModSetting : IModSerialize
    {
        private string name;
        private ModSettingType type;
        /// <summary>
        /// Only the field matching the type is meaningful; the others stay at these defaults.
        /// </summary>
        private bool boolValue = false;
        private int intValue    = 0;
        private float floatValue = 0f;
        private string stringValue = "";

        public string Name { get { return name; } }
        public ModSettingType Type { get { return type; } }

        /// <summary>
        /// Each getter returns its stored value only when the setting's type matches, and otherwise
        /// returns the fallback. Reading an Int setting with GetFloatValue therefore yields 0f, not
        /// a converted number.
        /// </summary>
        public bool GetBoolValue(bool fallbackValue = false) { return type == ModSettingType.Bool? boolValue : fallbackValue; }
        public int GetIntValue(int fallbackValue = 0) { return type == ModSettingType.Int ? intValue : fallbackValue; }
        public float GetFloatValue(float fallbackValue = 0f) { return type == ModSettingType.Float ? floatValue : fallbackValue; }
        public string GetStringValue(string fallbackValue = "") { return type == ModSettingType.String ? stringValue : fallbackValue; }

        void IModSerialize.OnModSerialize(BinaryWriter stream)
        {
            // save name 
            stream.Write(name);
            // save type
            stream.Write((int)type);

            // save the setting value based on type
            switch(type)
            {
                // A type outside the four cases writes nothing after the type code, and reading
                // does the same, so the stream stays aligned. An Int setting named speed with
                // value 3 is written as the string, the type code, then the Int32 3.
                case ModSettingType.Bool:
                    stream.Write(boolValue);
                    break;
                case ModSettingType.Int:
                    stream.Write(intValue);
                    break;
                case ModSettingType.Float:
                    stream.Write(floatValue);
                    break;
                case ModSettingType.String:
                    stream.Write(stringValue);
                    break;
            }
        }

        void IModSerialize.OnModDeserialize(BinaryReader stream)
        {
            name = stream.ReadString();
            // The type must be read before the value, because it selects which reader method and
            // how many bytes follow.
            type = (ModSettingType)stream.ReadInt32();

            // read setting value based on type
            switch (type)
            {
                case ModSettingType.Bool:
                    boolValue = stream.ReadBoolean();
                    break;
                case ModSettingType.Int:
                    intValue = stream.ReadInt32();
                    break;
                case ModSettingType.Float:
                    floatValue = stream.ReadSingle();
                    break;
                case ModSettingType.String:
                    stringValue = stream.ReadString();
                    break;
            }
        }
    }

    internal sealed class ModSettings : IModSerialize
    {
        private List<ModSetting> settings = new List<ModSetting>();

        public int SettingsCount { get { return settings.Count; } }
        public bool HasSettings { get { return settings.Count > 0; } }

        public bool Exists(string settingName)
        {
            // Names are matched with ordinal, case-sensitive equality, and the first match wins,
            // so among duplicate names later entries are never found here.
            return settings.Find(s => s.Name == settingName) != null;
        }
        public bool Exists(string settingName, ModSettingType type)
        {
            return settings.Find(s => s.Name == settingName && s.Type == type) != null;
        }

        public ModSetting Find(string settingName)
        {
            return settings.Find(s => s.Name == settingName);
        }
        public ModSetting Find(string settingName, ModSettingType type)
        {
            return settings.Find(s => s.Name == settingName && s.Type == type);
        }
        public ModSetting[] FindAll()
        {
            // Returns a new array, so changing it does not alter the stored list; the ModSetting
            // objects themselves are shared.
            return this.settings.ToArray();
        }
        public ModSetting[] FindAll(ModSettingType type)
        {
            List<ModSetting> data = new List<ModSetting>();
            foreach(var setting in this.settings)
            {
                if(setting.Type == type)
                {
                    data.Add(setting);
                }
            }
            return data.ToArray();
        }

        void IModSerialize.OnModSerialize(BinaryWriter stream)
        {
            // save settings count
            stream.Write(settings.Count);

            // save each setting's data
            for(int i = 0; i < settings.Count; i++)
            {
                ((IModSerialize)settings[i]).OnModSerialize(stream);
            }
        }

        void IModSerialize.OnModDeserialize(BinaryReader stream)
        {
            // read settings count
            int length = stream.ReadInt32();

            // read settings and their data
            for(int i = 0; i < length; i++)
            {
                ModSetting tmp = new ModSetting();
                ((IModSerialize)tmp).OnModDeserialize(stream);

                // Settings are appended to any already in the list, so deserializing twice into
                // one instance keeps both sets.
                this.settings.Add(tmp);
            }
        }
    }
}
