/*
 * Holds cave display settings as a loose JSON object read from one file, and exposes each value as
 * a typed property. The file-path constructor loads the whole file into _rawData. Each getter
 * reads one key through GetBoolean or GetFloat, which fall back to false or 0. Each setter stores
 * its key through SetParameter and then rewrites the entire file through SaveToConfig. Changes
 * reach disk only when a readable file was found at construction, because saving is skipped while
 * _filepath is null.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using WelmeTor.Json;

namespace WelmeTor.Integration.Unity
{
    public class CaveSettings
    {
        #region ReadRawSettingsFromJsonAndSave
        /// <summary>
        /// Save target; stays null when built without a path, when the file was missing, or when
        /// loading threw, and in each of those cases every save does nothing.
        /// </summary>
        private readonly string _filepath;
        /// <summary>
        /// Starts as an empty object so a missing or unreadable file still yields defaults; it
        /// becomes null only if the file deserializes to null, and every helper checks for that.
        /// </summary>
        private readonly JsonObject _rawData = new JsonObject();

        /// <summary>
        /// Builds an instance with no backing file: reads return false or 0, and sets change only
        /// memory.
        /// </summary>
        public CaveSettings(){}
        
        public CaveSettings(string filepath)
        {
            try
            {
                // A missing file leaves both fields at their initial values, so the object still
                // works in memory but has nowhere to save.
                if (!File.Exists(filepath))
                {
                    return;
                }
                // The path is kept before parsing; if reading or deserializing then throws, the
                // catch clears it again so nothing is written over a file that could not be
                // loaded.
                _filepath = filepath;
                var json = File.ReadAllText(filepath);
                _rawData = JsonConvert.DeserializeObject<JsonObject>(json);
            }
            catch(Exception)
            {
                _filepath = null;
            }
        }
        
        /// <summary>
        /// Serializes the full object, not just the changed key, and overwrites the file; write
        /// errors are swallowed, so a failed save is silent while memory keeps the new value.
        /// </summary>
        private void SaveToConfig(bool fromSetter = false)
        {
            if (_rawData == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(_filepath))
            {
                return;
            }

            try
            {
                var content = JsonConvert.SerializeObject(_rawData);
                File.WriteAllText(_filepath, content);

            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Explicit save for callers; it does the same work as the save each setter triggers.
        /// </summary>
        public void SaveToConfig()
        {
            SaveToConfig(false);
        }

        /// <summary>
        /// Gives false when the key is reported null or empty, or when its value cannot be read as
        /// a boolean, so an absent flag and a false flag look the same to callers.
        /// </summary>
        private bool GetBoolean(string parameterName)
        {
            if (_rawData == null || _rawData.IsNullOrEmpty(parameterName))
            {
                return false;
            }
            
            try
            {
                return this._rawData[parameterName].AsBoolValue;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same fallback rule as GetBoolean with 0 as the default, so an absent WallWidth and a
        /// stored 0 read alike.
        /// </summary>
        private float GetFloat(string parameterName)
        {
            if (_rawData == null || _rawData.IsNullOrEmpty(parameterName))
            {
                return 0;
            }

            try
            {
                return _rawData[parameterName].AsFloatValue;

            }
            catch
            {
                return 0;
            }
            
        }

        /// <summary>
        /// Adds or replaces the key; when the file held JSON null there is no object to update and
        /// the value is dropped.
        /// </summary>
        private void SetParameter(string parameterName, JsonValue value)
        {
            if (_rawData == null)
            {
                return;
            }

            _rawData[parameterName] = value;
        }
        #endregion //ReadRawSettingsFromJsonAndSave
        
        #region PublicCaveSettings

        /// <summary>
        /// Every setter stores and then saves the whole file, so setting three properties in a row
        /// writes the file three times.
        /// </summary>
        public bool IsActive
        {
            get => GetBoolean("IsActive");
            set
            {
                SetParameter("IsActive", new JsonValue(value));
                SaveToConfig(true);
            }
        }
        
        public bool FlipFront
        {
            get => GetBoolean("FlipFront");
            set
            {
                SetParameter("FlipFront", new JsonValue(value));
                SaveToConfig(true);
            }
        }
        
        public bool FlipLeft
        {
            get => GetBoolean("FlipLeft");
            set
            {
                SetParameter("FlipLeft", new JsonValue(value));
                SaveToConfig(true);
            }
        }
        
        public bool FlipRight
        {
            get => GetBoolean("FlipRight");
            set
            {
                SetParameter("FlipRight", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public bool PresentorInput
        {
            get => GetBoolean("PresentorInput");
            set
            {
                SetParameter("PresentorInput", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public bool ScreenLeft
        {
            get => GetBoolean("ScreenLeft");
            set
            {
                SetParameter("ScreenLeft", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public bool ScreenRight
        {
            get => GetBoolean("ScreenRight");
            set
            {
                SetParameter("ScreenRight", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float Separation
        {
            get => GetFloat("Separation");
            set
            {
                SetParameter("Separation", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float WallWidth
        {
            get => GetFloat("WallWidth");
            set
            {
                SetParameter("WallWidth", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float DistanceToWall
        {
            get => GetFloat("DistanceToWall");
            set
            {
                SetParameter("DistanceToWall", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float OffsetX
        {
            get => GetFloat("OffsetX");
            set
            {
                SetParameter("OffsetX", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float OffsetY
        {
            get => GetFloat("OffsetY");
            set
            {
                SetParameter("OffsetY", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float LeftAngle
        {
            get => GetFloat("LeftAngle");
            set
            {
                SetParameter("LeftAngle", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float RightAngle
        {
            get => GetFloat("RightAngle");
            set
            {
                SetParameter("RightAngle", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float MouseSpeed
        {
            get => GetFloat("MouseSpeed");
            set
            {
                SetParameter("MouseSpeed", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float WalkSpeed
        {
            get => GetFloat("WalkSpeed");
            set
            {
                SetParameter("WalkSpeed", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float DistanceAboveFloor
        {
            get => GetFloat("DistanceAboveFloor");
            set
            {
                SetParameter("DistanceAboveFloor", new JsonValue(value));
                SaveToConfig(true);
            }
        }

        public float CaveUserHeight
        {
            get => GetFloat("CaveUserHeight");
            set
            {
                SetParameter("CaveUserHeight", new JsonValue(value));
                SaveToConfig(true);
            }
        }
        #endregion //PublicCaveSettings
    }
}
