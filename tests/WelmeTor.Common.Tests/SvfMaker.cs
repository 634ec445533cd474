using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;
using SQLite;

namespace WelmeTor.Common.Tests
{
    /// <summary>
    /// Writes a small SVF derivative (one triangle, one SimplePhong material, a property database) the way Forge lays it
    /// out, in the stand-in server's data folder: &lt;data&gt;/&lt;urn&gt;/manifest.json, metadata, properties and output/0/*.
    /// </summary>
    public static class SvfMaker
    {
        /// <summary>
        /// The folder name under the data path; SvfUrn and DatabaseUrn embed it, so the three must
        /// stay in step.
        /// </summary>
        public const string Urn = "dXJuOmFkc2sudGVzdDpib3g";
        public const string ViewGuid = "6f1d-view-3d";
        public const string SvfUrn = "urn:adsk.viewing:fs.file:" + Urn + "/output/0/0.svf";
        public const string DatabaseUrn = "urn:adsk.viewing:fs.file:" + Urn + "/output/0/properties.db";

        public static void Write(string dataPath)
        {
            var dir = Path.Combine(dataPath, Urn);
            var output = Path.Combine(dir, "output", "0");
            Directory.CreateDirectory(output);
            Directory.CreateDirectory(Path.Combine(dir, "metadata"));
            Directory.CreateDirectory(Path.Combine(dir, "properties"));

            var camera = new JArray(10, 10, 10, 0, 0, 0, 0, 0, 1, 1, 0, 0, 0);
            File.WriteAllText(Path.Combine(dir, "manifest.json"), new JObject
            {
                ["type"] = "manifest", ["status"] = "success", ["progress"] = "complete", ["urn"] = Urn,
                ["derivatives"] = new JArray(new JObject
                {
                    ["name"] = "box.rvt", ["outputType"] = "svf", ["status"] = "success",
                    ["children"] = new JArray(
                        new JObject
                        {
                            ["guid"] = ViewGuid, ["type"] = "geometry", ["role"] = "3d", ["name"] = "{3D}",
                            ["children"] = new JArray(
                                new JObject { ["guid"] = "svf-node", ["type"] = "resource", ["role"] = "graphics", ["urn"] = SvfUrn },
                                new JObject { ["guid"] = "home", ["type"] = "view", ["role"] = "3d", ["name"] = "Home", ["camera"] = camera })
                        },
                        new JObject { ["guid"] = "db", ["type"] = "resource", ["role"] = "Autodesk.CloudPlatform.PropertyDatabase", ["urn"] = DatabaseUrn })
                })
            }.ToString());

            // Named after the view guid. Object 2 nests under object 1, and these ids match the
            // entity ids in properties.db.
            File.WriteAllText(Path.Combine(dir, "metadata", ViewGuid + ".json"), new JObject
            {
                ["data"] = new JObject
                {
                    ["type"] = "objects",
                    ["objects"] = new JArray(new JObject { ["objectid"] = 1, ["name"] = "Model", ["objects"] = new JArray(new JObject { ["objectid"] = 2, ["name"] = "Box [1001]" }) })
                }
            }.ToString());
            // externalId values match the external_id column of _objects_id, and only object 2
            // carries a property group.
            File.WriteAllText(Path.Combine(dir, "properties", ViewGuid + ".json"), new JObject
            {
                ["data"] = new JObject
                {
                    ["type"] = "properties",
                    ["collection"] = new JArray(
                        new JObject { ["objectid"] = 1, ["name"] = "Model", ["externalId"] = "ext-model" },
                        new JObject { ["objectid"] = 2, ["name"] = "Box [1001]", ["externalId"] = "ext-box", ["properties"] = new JObject { ["Dimensions"] = new JObject { ["Width"] = "2 m" } } })
                }
            }.ToString());

            // Written under output/0, where DatabaseUrn points.
            WritePropertyDatabase(Path.Combine(output, "properties.db"));

            // The SVF itself: a zip of manifest.json (the assets) and metadata.json (orientation and unit)
            using (var svf = ZipFile.Open(Path.Combine(output, "0.svf"), ZipArchiveMode.Create))
            {
                // Each asset uri must match a file written below: FragmentList.pack,
                // GeometryMetadata.pf, Materials.json.gz and 0.pf.
                WriteEntry(svf, "manifest.json", new JObject
                {
                    ["name"] = "0.svf", ["manifestversion"] = 2,
                    ["assets"] = new JArray(
                        Asset("FragmentList.pack", "Autodesk.CloudPlatform.FragmentList"),
                        Asset("GeometryMetadata.pf", "Autodesk.CloudPlatform.GeometryMetadataList"),
                        Asset("Materials.json.gz", "ProteinMaterials"),
                        Asset("0.pf", "Autodesk.CloudPlatform.PackFile"))
                }.ToString());
                WriteEntry(svf, "metadata.json", new JObject
                {
                    ["version"] = "1.0",
                    ["metadata"] = new JObject
                    {
                        ["world up vector"] = new JObject { ["XYZ"] = new JArray(0, 0, 1) },
                        ["world front vector"] = new JObject { ["XYZ"] = new JArray(0, -1, 0) },
                        ["world bounding box"] = new JObject { ["minXYZ"] = new JArray(0, 0, 0), ["maxXYZ"] = new JArray(2, 2, 0) },
                        ["distance unit"] = new JObject { ["value"] = "m" },
                        ["custom values"] = new JObject { ["angleToTrueNorth"] = 0 },
                    }
                }.ToString());
            }

            // Fragment list: one visible fragment, material 0, geometry 0, translated by (1, 0, 0), database id 2
            var fragment = new Writer();
            // Flag byte 1 marks the fragment visible; material index 0 and geometry index 0 follow
            // as VarInts.
            fragment.Byte(1); fragment.VarInt(0); fragment.VarInt(0);
            // A byte 0, then the translation as three doubles.
            fragment.Byte(0); fragment.Double(1); fragment.Double(0); fragment.Double(0);
            // The fragment's box, min then max, the same (0,0,0)-(2,2,0) as the world bounding
            // box.
            fragment.Floats(0, 0, 0, 2, 2, 0);
            // Database id 2 is the box in properties.db and in the metadata tree.
            fragment.VarInt(2);
            // The fragment entry is written with entry version 5.
            File.WriteAllBytes(Path.Combine(output, "FragmentList.pack"), Pack("Autodesk.CloudPlatform.FragmentList", "Autodesk.CloudPlatform.FragmentList", 5, fragment.Bytes()));

            // Geometry metadata: geometry 0 is entity 0 of pack 0.pf
            var meta = new Writer();
            // The geometry's box, a UInt16, then the pack name and the entity index inside that
            // pack.
            meta.Byte(0); meta.Floats(0, 0, 0, 2, 2, 0); meta.UInt16(1); meta.String("0.pf"); meta.VarInt(0);
            File.WriteAllBytes(Path.Combine(output, "GeometryMetadata.pf"), Pack("Autodesk.CloudPlatform.GeometryMetadataList", "Autodesk.CloudPlatform.GeometryMetadata", 3, meta.Bytes()));

            // Pack 0: one OpenCTM RAW mesh, a triangle with normals
            var mesh = new Writer();
            // OpenCTM header: magic, format version 5, and the 4-byte method id "RAW" padded with
            // a zero byte.
            mesh.Ascii("OCTM"); mesh.Int32(5); mesh.Ascii("RAW"); mesh.Byte(0);
            // 3 vertices, 1 triangle, no UV maps, no attribute maps, flags 1 (normals present),
            // and an empty comment of length 0.
            mesh.Int32(3); mesh.Int32(1); mesh.Int32(0); mesh.Int32(0); mesh.Int32(1); mesh.Int32(0);
            mesh.Ascii("INDX"); mesh.Int32(0); mesh.Int32(2); mesh.Int32(1);
            mesh.Ascii("VERT"); mesh.Floats(0, 0, 0, 2, 0, 0, 0, 2, 0);
            mesh.Ascii("NORM"); mesh.Floats(0, 0, 1, 0, 0, 1, 0, 0, 1);
            // Only this pack is gzipped; FragmentList.pack and GeometryMetadata.pf are written
            // raw.
            File.WriteAllBytes(Path.Combine(output, "0.pf"), Gzip(Pack("Autodesk.CloudPlatform.PackFile", "Autodesk.CloudPlatform.OpenCTM", 1, mesh.Bytes())));

            // Key "0" is the material index the fragment refers to; its userassets entry selects
            // the inner SimplePhong material "0".
            var materials = new JObject
            {
                ["materials"] = new JObject
                {
                    ["0"] = new JObject
                    {
                        ["userassets"] = new JArray("0"),
                        ["materials"] = new JObject
                        {
                            ["0"] = new JObject
                            {
                                ["tag"] = "Concrete", ["definition"] = "SimplePhong",
                                ["properties"] = new JObject { ["colors"] = new JObject { ["generic_diffuse"] = new JObject { ["values"] = new JArray(new JObject { ["r"] = 0.8, ["g"] = 0.2, ["b"] = 0.2, ["a"] = 1 }) } } }
                            }
                        }
                    }
                }
            };
            File.WriteAllBytes(Path.Combine(output, "Materials.json.gz"), Gzip(Encoding.UTF8.GetBytes(materials.ToString())));
        }

        static JObject Asset(string uri, string type) => new JObject { ["id"] = uri, ["type"] = type, ["uri"] = uri };

        static void WriteEntry(ZipArchive zip, string name, string text)
        {
            // Disposing the entry stream closes the entry. In Create mode a ZipArchive allows only
            // one open entry at a time.
            using (var stream = zip.CreateEntry(name).Open())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        // Forge's property database: object ids, attributes, values and the entity-attribute-value links.
        static void WritePropertyDatabase(string path)
        {
            using (var db = new SQLiteConnection(path))
            {
                db.Execute("CREATE TABLE _objects_id (id INTEGER PRIMARY KEY, external_id TEXT, viewable_id TEXT)");
                db.Execute("CREATE TABLE _objects_attr (id INTEGER PRIMARY KEY, name TEXT, category TEXT, data_type INTEGER, data_type_context TEXT, description TEXT, display_name TEXT, flags INTEGER, display_precision INTEGER)");
                db.Execute("CREATE TABLE _objects_val (id INTEGER PRIMARY KEY, value TEXT)");
                db.Execute("CREATE TABLE _objects_eav (id INTEGER PRIMARY KEY, entity_id INTEGER, attribute_id INTEGER, value_id INTEGER)");
                db.Execute("INSERT INTO _objects_id VALUES (1, 'ext-model', NULL), (2, 'ext-box', NULL)");
                // Attributes 1 and 2 use the __name__ and __category__ categories for the object's
                // name and category; only attribute 3 is an ordinary property.
                db.Execute("INSERT INTO _objects_attr (id, name, category, display_name) VALUES (1, 'name', '__name__', ''), (2, 'category', '__category__', ''), (3, 'Width', 'Dimensions', 'Width')");
                db.Execute("INSERT INTO _objects_val VALUES (1, 'Box [1001]'), (2, 'Walls'), (3, '2 m')");
                // All three links belong to entity 2, so entity 1 has no values. The eav ids are
                // assigned by SQLite.
                db.Execute("INSERT INTO _objects_eav (entity_id, attribute_id, value_id) VALUES (2, 1, 1), (2, 2, 2), (2, 3, 3)");
            }
        }

        // A pack file: header, entries (each a type index and its data), the entry offsets, the types, and the two offsets.
        static byte[] Pack(string packType, string entryType, int entryVersion, params byte[][] entries)
        {
            var w = new Writer();
            // Header: the pack type as a length-prefixed string, then version 1.
            w.String(packType); w.Int32(1);
            var offsets = new List<int>();
            foreach (var entry in entries)
            {
                // Each offset points at the entry's 4-byte type index, which is always 0, the only
                // type written below.
                offsets.Add(w.Length);
                w.Int32(0);
                w.Raw(entry);
            }
            // Example: pack type "X" with one 5-byte entry gives a 6-byte header (1 + 1 + 4), the
            // entry at 6, and this offset at 6 + 4 + 5 = 15.
            var entriesOffset = w.Length;
            w.VarInt(offsets.Count);
            foreach (var offset in offsets) w.Int32(offset);
            var typesOffset = w.Length;
            w.VarInt(1); w.String("Autodesk.CloudPlatform.PackEntry"); w.String(entryType); w.VarInt(entryVersion);
            // The two offsets fill the last 8 bytes, so a reader locates both tables from the end
            // of the file.
            w.Int32(entriesOffset); w.Int32(typesOffset);
            return w.Bytes();
        }

        static byte[] Gzip(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray so its final block reaches the
                // MemoryStream; ToArray still works once the stream is closed.
                using (var gz = new GZipStream(ms, CompressionMode.Compress)) gz.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        class Writer
        {
            readonly MemoryStream _ms = new MemoryStream();
            readonly BinaryWriter _w;
            public Writer() { _w = new BinaryWriter(_ms); }
            /// <summary>
            /// Pack records this as the current write position; only raw byte writes pass through
            /// the BinaryWriter.
            /// </summary>
            public int Length => (int)_ms.Length;
            public byte[] Bytes() { _w.Flush(); return _ms.ToArray(); }
            public void Byte(byte b) => _w.Write(b);
            public void UInt16(ushort v) => _w.Write(v);
            public void Int32(int v) => _w.Write(v);
            public void Double(double v) => _w.Write(v);
            /// <summary>
            /// BinaryWriter always writes little-endian 4-byte singles.
            /// </summary>
            public void Floats(params float[] values) { foreach (var v in values) _w.Write(v); }
            public void Raw(byte[] bytes) => _w.Write(bytes);
            public void Ascii(string s) => _w.Write(Encoding.ASCII.GetBytes(s));
            /// <summary>
            /// The UTF-8 byte count is written as a VarInt, then the bytes, with no terminator.
            /// </summary>
            public void String(string s) { var b = Encoding.UTF8.GetBytes(s); VarInt(b.Length); _w.Write(b); }
            /// <summary>
            /// 7 bits per byte, low bits first, with the high bit set when more bytes follow: 300
            /// becomes 0xAC 0x02 and 0 becomes one 0x00 byte. Callers pass only non-negative
            /// values; a negative v stays negative under &gt;&gt;= and the loop would not end.
            /// </summary>
            public void VarInt(int v)
            {
                do
                {
                    var b = (byte)(v & 0x7f);
                    v >>= 7;
                    _w.Write((byte)(b | (v != 0 ? 0x80 : 0)));
                } while (v != 0);
            }
        }
    }
}
