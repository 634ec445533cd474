/*
 * Element properties: named records with ids, a category, a level and nested parameter groups,
 * plus their database rows. A Property's Parameters are held as a group-to-key-to-value
 * dictionary. In the row they are stored as one JSON string, which Parameters.Deserialize turns
 * back into a Parameters object when the row is read. BackendTable is a separate string-keyed row
 * with a single data column.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace WelmeTor.Format.Resources
{
    public class BackendTable
    {
        [SQLite.PrimaryKey]
        public string GUID { get; set; }
        public string BackendData { get; set; }
        
    }
    public class PropertyTable
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public int FamilyId { get; set; }
        public string Name { get; set; }
        public string SourceType { get; set; }
        public string ResourceId { get; set; }
        public string Category { get; set; }
        public int LevelId { get; set; }
        public Guid ProjectId { get; set; }
        public string Parameters { get; set; }

        internal Property ToProperty()
        {            
            // The object initializer runs after the Property constructor, so each value here
            // overrides the constructor defaults.
            return new Property
            {
                Guid = Guid == Guid.Empty ? Guid.NewGuid() : Guid,
                ProjectId = ProjectId,
                Id = Id,
                FamilyId = FamilyId,
                Name = Name,
                SourceType = String.IsNullOrEmpty(SourceType) ? "Revit": SourceType,
                ResourceId = String.IsNullOrEmpty(ResourceId) ? Id.ToString(): ResourceId,
                Category = Category,
                LevelId = LevelId,
                Parameters = Resources.Parameters.Deserialize(Parameters)
            };
        }
    }

    public class Parameters
    {
        public Dictionary<string, Dictionary<string, string>> Values;

        public Parameters(Parameters parameters = null)
        {
            Values = new Dictionary<string, Dictionary<string, string>>();
            // Each group's inner dictionary is copied, so adding or changing keys in the copy
            // leaves the source Parameters untouched.
            if(parameters != null)
                foreach (var pair in parameters.Values)
                    Values[pair.Key] = new Dictionary<string, string>(pair.Value);
            }

        public void AddParameter(string group, string key, string value)
        {
            if (!Values.ContainsKey(group))
                Values[group] = new Dictionary<string, string>();
            // Creates the group on first use, and overwrites any earlier value for the same key.
            Values[group][key] = value;
        }

        public bool TryGetParameter(string group, string key, out string value)
        {
            // value is null whenever the method returns false, whether the group or the key is
            // missing.
            value = null;
            if (!Values.ContainsKey(group) || !Values[group].ContainsKey(key))
                return false;
            value = Values[group][key];
            return true;
        }

        public static Parameters Deserialize(string data)
        {
            var parameters = new Parameters();
            try
            {
                // The JSON literal null deserializes to null and is replaced by an empty
                // dictionary. Any exception, such as one from malformed JSON, is caught and leaves
                // the empty dictionary from the constructor.
                parameters.Values = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(data) ?? new Dictionary<string, Dictionary<string, string>>();
            }
            catch { }
            return parameters;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(Values);
        }
    }

    public class Property
    {
        public Guid Guid;
        public Guid ProjectId;
        public int Id;
        public int FamilyId;
        public string Name;
        public string SourceType;
        public string ResourceId;
        public string Category;
        public int LevelId;
        public Parameters Parameters;

        /// <summary>
        /// A supplied Parameters is copied, not shared, so later edits on either side stay
        /// separate. With null, the parameters start empty.
        /// </summary>
        public Property(Parameters parameters = null)
        {
            Guid = Guid.NewGuid();
            Id = -1;
            FamilyId = -1;
            Name = "";
            SourceType = "";
            ResourceId = "-1";
            Category = "";
            LevelId = -1;
            Parameters = new Parameters(parameters);
        }

        public void AddParameter(string group, string key, string value) =>  Parameters.AddParameter(group, key, value);

        public bool TryGetParameter(string group, string key, out string value) => Parameters.TryGetParameter(group, key, out value);


        internal PropertyTable ToPropertyTable()
        {
            return new PropertyTable
            {
                Guid = Guid == Guid.Empty ? Guid.NewGuid() : Guid,
                ProjectId = ProjectId,
                Id = Id,
                FamilyId = FamilyId,
                Name = Name,
                SourceType = SourceType,
                ResourceId = ResourceId,
                Category = Category,
                LevelId = LevelId,
                Parameters = Parameters.Serialize()
            };
        }
    }
}
