// Reads a PLY point cloud (ASCII or binary little-endian): the vertices' x, y, z and, where the file has them,
// red, green, blue (and alpha) bytes. TeaCloud.LoadAndInstancePLYRaw builds its point mesh from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public static class PLYReader
{
    public class CloudData
    {
        public List<Vector3> vertices = new List<Vector3>();
        public List<Color32> colors = new List<Color32>();
    }

    /// <summary>The file's points, or null when it isn't a PLY file this reader knows.</summary>
    public static CloudData LoadPLY(string filePath)
    {
        if (!File.Exists(filePath)) return null;
        using (var stream = File.OpenRead(filePath))
        {
            var format = "";
            var count = 0;
            var properties = new List<(string type, string name)>();
            var inVertex = false;
            for (var line = ReadLine(stream); line != "end_header"; line = ReadLine(stream))
            {
                if (line == null) return null;
                var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts[0] == "format") format = parts[1];
                else if (parts[0] == "element") { inVertex = parts[1] == "vertex"; if (inVertex) count = int.Parse(parts[2]); }
                else if (parts[0] == "property" && inVertex && parts[1] != "list") properties.Add((parts[1], parts[2]));
            }
            if (format != "ascii" && format != "binary_little_endian") return null;

            var data = new CloudData();
            var reader = new BinaryReader(stream);
            var values = new Dictionary<string, double>();
            for (var i = 0; i < count; i++)
            {
                values.Clear();
                var ascii = format == "ascii" ? ReadLine(stream)?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : null;
                for (var p = 0; p < properties.Count; p++)
                    values[properties[p].name] = ascii != null ? double.Parse(ascii[p], CultureInfo.InvariantCulture) : ReadBinary(reader, properties[p].type);
                data.vertices.Add(new Vector3((float)values["x"], (float)values["y"], (float)values["z"]));
                if (values.ContainsKey("red"))
                    data.colors.Add(new Color32((byte)values["red"], (byte)values["green"], (byte)values["blue"], values.TryGetValue("alpha", out var a) ? (byte)a : (byte)255));
                else
                    data.colors.Add(new Color32(255, 255, 255, 255));
            }
            return data;
        }
    }

    private static double ReadBinary(BinaryReader reader, string type)
    {
        switch (type)
        {
            case "char": case "int8": return reader.ReadSByte();
            case "uchar": case "uint8": return reader.ReadByte();
            case "short": case "int16": return reader.ReadInt16();
            case "ushort": case "uint16": return reader.ReadUInt16();
            case "int": case "int32": return reader.ReadInt32();
            case "uint": case "uint32": return reader.ReadUInt32();
            case "double": case "float64": return reader.ReadDouble();
            default: return reader.ReadSingle();
        }
    }

    // A header or ASCII line, read byte by byte so that the binary body after the header stays unread.
    private static string ReadLine(Stream stream)
    {
        var bytes = new List<byte>();
        int b;
        while ((b = stream.ReadByte()) >= 0 && b != '\n') bytes.Add((byte)b);
        if (b < 0 && bytes.Count == 0) return null;
        return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
    }
}
