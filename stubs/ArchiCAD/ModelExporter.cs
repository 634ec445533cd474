// Stand-in for ArchiCAD's 3D file savers (3D Studio .3ds and 3D Manufacturing Format .3mf): writes the elements'
// triangulated bodies, one object per element.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ArchiCAD
{
    internal static class ModelExporter
    {
        public static bool Write(List<Element> elements, string fileName, bool as3mf, Action<double> progress, Func<bool> cancel)
        {
            var objects = new List<byte[]>();
            var model = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<model unit=\"meter\" xmlns=\"http://schemas.microsoft.com/3dmanufacturing/core/2015/02\"><resources>");
            for (int i = 0; i < elements.Count; i++)
            {
                if (cancel()) return false;
                Element e = elements[i];
                if (as3mf) Append3mfObject(model, i + 1, e);
                else objects.Add(Chunk(0x4000, Concat(Encoding.ASCII.GetBytes((e.Name ?? "Element") + "\0"), Chunk(0x4100, Concat(VertexChunk(e), FaceChunk(e))))));
                progress((i + 1) / (double)elements.Count);
            }
            if (as3mf)
            {
                model.Append("</resources><build>");
                for (int i = 0; i < elements.Count; i++) model.AppendFormat("<item objectid=\"{0}\"/>", i + 1);
                model.Append("</build></model>");
                Write3mf(fileName, model.ToString());
            }
            else
            {
                byte[] editor = Chunk(0x3D3D, Concat(objects.ToArray()));
                File.WriteAllBytes(fileName, Chunk(0x4D4D, Concat(Chunk(0x0002, BitConverter.GetBytes(3)), editor)));
            }
            return true;
        }

        private static void Append3mfObject(StringBuilder model, int id, Element e)
        {
            model.AppendFormat("<object id=\"{0}\" name=\"{1}\" type=\"model\"><mesh><vertices>", id, System.Security.SecurityElement.Escape(e.Name ?? ""));
            foreach (float[] v in e.Vertices)
                model.AppendFormat(CultureInfo.InvariantCulture, "<vertex x=\"{0}\" y=\"{1}\" z=\"{2}\"/>", v[0], v[1], v[2]);
            model.Append("</vertices><triangles>");
            foreach (int[] t in e.Triangles)
                model.AppendFormat("<triangle v1=\"{0}\" v2=\"{1}\" v3=\"{2}\"/>", t[0], t[1], t[2]);
            model.Append("</triangles></mesh></object>");
        }

        private static void Write3mf(string fileName, string model)
        {
            if (File.Exists(fileName)) File.Delete(fileName);
            using (ZipArchive zip = ZipFile.Open(fileName, ZipArchiveMode.Create))
            {
                Entry(zip, "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"model\" ContentType=\"application/vnd.ms-package.3dmanufacturing-3dmodel+xml\"/></Types>");
                Entry(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Target=\"/3D/3dmodel.model\" Id=\"rel0\" Type=\"http://schemas.microsoft.com/3dmanufacturing/2013/01/3dmodel\"/></Relationships>");
                Entry(zip, "3D/3dmodel.model", model);
            }
        }

        private static void Entry(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                writer.Write(text);
        }

        private static byte[] VertexChunk(Element e)
        {
            var data = new List<byte>(BitConverter.GetBytes((ushort)e.Vertices.Count));
            foreach (float[] v in e.Vertices)
                for (int k = 0; k < 3; k++) data.AddRange(BitConverter.GetBytes(v[k]));
            return Chunk(0x4110, data.ToArray());
        }

        private static byte[] FaceChunk(Element e)
        {
            var data = new List<byte>(BitConverter.GetBytes((ushort)e.Triangles.Count));
            foreach (int[] t in e.Triangles)
            {
                for (int k = 0; k < 3; k++) data.AddRange(BitConverter.GetBytes((ushort)t[k]));
                data.AddRange(BitConverter.GetBytes((ushort)0));
            }
            return Chunk(0x4120, data.ToArray());
        }

        private static byte[] Chunk(ushort id, byte[] content)
        {
            return Concat(BitConverter.GetBytes(id), BitConverter.GetBytes((uint)(content.Length + 6)), content);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var all = new List<byte>();
            foreach (byte[] part in parts) all.AddRange(part);
            return all.ToArray();
        }
    }
}
