// Stand-in for the UMod host (UMod runtime): IModPersistentData, a mod's saved values in one file under the
// player's persistent data folder (<mod name>.moddata), written on each save.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UMod
{
    internal sealed class ModPersistentData : IModPersistentData
    {
        private readonly string path;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ModPersistentData(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    switch ((ModSettingType)reader.ReadInt32())
                    {
                        case ModSettingType.Bool: values[key] = reader.ReadBoolean(); break;
                        case ModSettingType.Int: values[key] = reader.ReadInt32(); break;
                        case ModSettingType.Float: values[key] = reader.ReadSingle(); break;
                        default: values[key] = reader.ReadString(); break;
                    }
                }
            }
        }

        public bool HasData => values.Count > 0;
        public IEnumerable<string> AllKeys => values.Keys.ToList();

        public void ClearAll() { values.Clear(); Save(); }
        public bool Exists(string key) => values.ContainsKey(key);
        public void SaveInt(string key, int value) { values[key] = value; Save(); }
        public void SaveFloat(string key, float value) { values[key] = value; Save(); }
        public void SaveBool(string key, bool value) { values[key] = value; Save(); }
        public void SaveString(string key, string value) { values[key] = value ?? string.Empty; Save(); }
        public int LoadInt(string key, int errorValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : errorValue;
        public float LoadFloat(string key, float errorValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : errorValue;
        public bool LoadBool(string key, bool errorValue = false) => values.TryGetValue(key, out object v) && v is bool b ? b : errorValue;
        public string LoadString(string key, string errorValue) => values.TryGetValue(key, out object v) && v is string s ? s : errorValue;

        private void Save()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(values.Count);
                foreach (KeyValuePair<string, object> pair in values)
                {
                    writer.Write(pair.Key);
                    switch (pair.Value)
                    {
                        case bool b: writer.Write((int)ModSettingType.Bool); writer.Write(b); break;
                        case int i: writer.Write((int)ModSettingType.Int); writer.Write(i); break;
                        case float f: writer.Write((int)ModSettingType.Float); writer.Write(f); break;
                        default: writer.Write((int)ModSettingType.String); writer.Write((string)pair.Value); break;
                    }
                }
            }
        }
    }
}
