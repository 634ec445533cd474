/*
 * Bundles a list of meshes and a list of prefabs as one binary-serializable geometry unit.
 * WriteData emits the meshes and then the prefabs through the shared entity-set helpers, and
 * GetData reads them back in that same order, replacing both lists, so the two methods must keep
 * matching sequences.
 */
using System.Collections.Generic;
using System.IO;
using WelmeTor.Format.Formatter;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    public class Document : ISerializable
    {
        public List<Mesh> Meshes = new List<Mesh>();
        public List<Prefab> Prefabs = new List<Prefab>();

        public void RecalculateNormals()
        {
            Meshes.ForEach(m => m.RecalculateNormals());
        }

        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            this.WriteEntitySetData(Meshes, writer);
            this.WriteEntitySetData(Prefabs, writer);
        }

        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            Meshes = this.ReadEntitySetData<Mesh>(reader);
            Prefabs = this.ReadEntitySetData<Prefab>(reader);
        }
    }
}
