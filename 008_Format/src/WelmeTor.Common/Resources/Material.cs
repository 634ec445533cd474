/*
 * Defines the SQLite row shapes for materials and lights, and a Material that extends the JSON
 * material format. The material converts itself to those rows and serializes in binary through its
 * converted standard form. The standard data is built lazily from the raw data and kept for reuse.
 */
using System;
using WelmeTor.Format.Formatter;
using SQLite;
using WelmeTor.LiveLink;
using global::WelmeTor.LiveLink.MaterialConverter;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources
{
    #region Database Entities
    public class MaterialTable
    {
        /// <summary>
        /// Id is the primary key, so two rows with the same Id cannot coexist in one table.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string StandardData { get; set; }
        public string Data { get; set; }
    }
    #endregion

    public class LightTable
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }

        public string Data { get; set; }
    }

    public class Material : MaterialJson, ISerializable // Inherited to match MaterialJson format
    {        
        public MaterialTable ToMaterialTable()
        {
            // StandardData is stored as its own JSON column, next to the full serialized material
            // in Data.
            return new MaterialTable
            {
                Id = Id,
                Name = Name,
                StandardData = JsonConvert.SerializeObject(this.StandardData),
                Data = Serialize()
            };
        }

        public LightTable ToLightTable()
        {
            return new LightTable
            {
                Id = Id,
                Name = Name,
                Data = Serialize()
            };
        }

        public static new Material Deserialize(string content)
        {
            return MaterialJson.Deserialize<Material>(content);
        }

        // Dis-loaded Material; convert the serialized data to Standard

        public global::WelmeTor.LiveLink.Material GetStandardData(int materialId = -1)
        {
            // The conversion runs only while StandardData is null. Later calls return the cached
            // object, even when a different materialId is passed.
            if (StandardData == null)
            {
                var container = new MaterialDataContainer
                {
                    Name = Name,
                    Type = Source.Type,
                    Data = Data
                };

                StandardData = MaterialConverter.ConvertMaterialContainerToMaterial(container, materialId);
            }

            return StandardData;
        }

        public void WriteData(System.IO.BinaryWriter writer, bool isPipe = false)
        {
            // The binary form is always the standard material, converted from Data on first use
            // with this material's Id.
            var standardData = GetStandardData(Id);
            standardData.WriteData(writer, isPipe);
        }

        public void GetData(System.IO.BinaryReader reader, bool isPipe = false)
        {
            // Reading replaces StandardData with a fresh instance filled from the stream; Name,
            // Data and the other JSON fields are not changed.
            StandardData = new global::WelmeTor.LiveLink.Material();
            StandardData.GetData(reader, isPipe);
        }
    }
}
