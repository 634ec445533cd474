/*
 * Keeps a record of an exported file: its name, tool version, local creation time, source
 * application and GUID. The record moves between JSON through ReadFromFile, a binary stream
 * through the matching WriteData and GetData, and a SQLite row through ManifestTable.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WelmeTor.Format.Formatter;
using SQLite;
using static WelmeTor.Format.Source;

namespace WelmeTor.Format
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Manifest :ISerializable
    {
        [JsonProperty]
        public string FileName;

        [JsonProperty]
        public string Version;

        [JsonProperty]
        public string CreatedTime;

        [JsonProperty]
        public Source Source;

        [JsonProperty]
        public string GUID;

        public Manifest(string fileName)
        {
            FileName = fileName;
            // Takes the version of the running assembly, and the Source created below uses it as
            // its own version.
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // This is local time, and the '/' in this custom format becomes the current culture's
            // date separator.
            CreatedTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            Source = new Source()
            {
                Type = Types.Generic,
                Version = Version
            };

            GUID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The class has no parameterless constructor, so Json.NET calls the one above and then
        /// overwrites the fields found in the JSON. Fields missing from the JSON keep the new GUID,
        /// the current time and a Generic source.
        /// </summary>
        public static Manifest ReadFromFile(FileInfo fileInfo)
        {
            string output = File.ReadAllText(fileInfo.FullName);
            var manifest = JsonConvert.DeserializeObject<Manifest>(output);
            return manifest;
        }

        internal ManifestTable ToManifestTable()
        {
            return new ManifestTable()
            {
                FileName = FileName,
                Version = Version,
                CreatedTime = CreatedTime,
                SourceType = Source.Type.ToString(),
                SourceVersion = Source.Version,
                GUID = GUID
            };
        }

        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            writer.WriteUTF8String(FileName);
            // If the GUID string does not parse, Guid.Empty is written instead and the write goes
            // on.
            Guid guid = Guid.Empty;
            try
            {
                guid = new Guid(GUID);
            }
            catch (Exception)
            {
                // ignored
            }
            // Writes a fixed 16 bytes with no length prefix, which GetData reads back with
            // ReadBytes(16). The field order here must match GetData exactly.
            writer.Write(guid.ToByteArray());
            writer.WriteUTF8String(Source.Type.ToString());
            writer.WriteUTF8String(Source.Version.ToString());
            writer.WriteUTF8String(Version);
            writer.WriteUTF8String(CreatedTime);
        }
        /// <summary>
        /// Fills this instance in place, so Source must not be null, and the constructor makes sure
        /// it is not.
        /// </summary>
        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            FileName = reader.ReadUTF8String();
            GUID = new Guid(reader.ReadBytes(16)).ToString();
            Source.Type = global::WelmeTor.Format.Source.GetSourceType(reader.ReadUTF8String());
            Source.Version = reader.ReadUTF8String();
            Version = reader.ReadUTF8String();
            CreatedTime = reader.ReadUTF8String();
        }
    }


    public class ManifestTable
    {
        /// <summary>
        /// Each row is keyed by its GUID, so a second row with the same GUID conflicts with this
        /// key.
        /// </summary>
        [PrimaryKey]
        public string GUID { get; set; }
        public string FileName { get; set; }
        public string Version { get; set; }
        public string CreatedTime { get; set; }
        public string SourceType { get; set; }
        public string SourceVersion { get; set; }

        /// <summary>
        /// The initializer at once replaces the GUID and time that the constructor makes. A
        /// SourceType string that GetSourceType does not know, such as NONE, comes back as Generic.
        /// </summary>
        internal Manifest ToManifest()
        {
            return new Manifest(FileName)
            {
                Version = Version,
                CreatedTime = CreatedTime,
                Source = new Source() { Type = Source.GetSourceType(SourceType), Version = SourceVersion },
                GUID = GUID
            };
        }
    }
}
