/*
 * Layers group mesh instances by mesh index under a name and a visibility flag. A Layer can be
 * stored as a database row holding its JSON, or written in a compact binary form with only its
 * name and two Guids. LayerSet collects layers in a sorted list keyed by Guid or name, and
 * compares sets by their keys alone.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeTor.Format.Formatter;


namespace WelmeTor.Format.Resources
{
    public class LayerSet
    {
        private readonly SortedList<string, Layer> _layers = new SortedList<string, Layer>();

        public void Add(Layer layer)
        {
            // A layer with both an Id and a ProjectId is keyed by the Id's string form; any other
            // layer is keyed by Name. A second layer with the same key replaces the first, and a
            // null Name is rejected by SortedList as a key.
            if (layer.Id != Guid.Empty && layer.ProjectId != Guid.Empty)
                _layers[layer.Id.ToString()] = layer;
            else
                _layers[layer.Name] = layer;
        }

        public SortedList<string, Layer> GetLayers() => _layers;

        /// <summary>
        /// Equal sets always have the same count, so using the count as the hash keeps it
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode() => _layers.Count;

        public override bool Equals(object obj)
        {
            LayerSet layerSet = obj as LayerSet;
            // A null or non-LayerSet argument makes the right side null, which never equals an
            // int, so the method returns false.
            if (_layers.Count != layerSet?._layers.Count)
            {
                return false;
            }

            // SortedList keeps its keys ordered, so comparing keys by index checks that both sets
            // hold the same keys; the Layer values are not compared. For example, two sets keyed
            // "A" and "B" are equal even if their layers differ in visibility.
            return !_layers.Where((t, i) => _layers.Keys[i] != layerSet._layers.Keys[i]).Any();
        }
    }

    public class LayerTable
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Visibility { get; set; }

        public Guid ProjectId { get; set; }

        public string Data { get; set; }

        public Layer Parse()
        {
            var layer = JsonConvert.DeserializeObject<Layer>(Data);
            // Newtonsoft runs the parameterless constructor first, which draws a Guid. An empty
            // Guid in the JSON overwrites it, so it is replaced here.
            if (layer.Id == Guid.Empty)
                layer.Id = Guid.NewGuid();
            return layer;
        }
    }

    public class Layer : ISerializable
    {
        public Guid Id;
        public Guid ProjectId;
        public string Name;
        public bool Visibility;
        /// <summary>
        /// Maps a mesh index to the instance indices in this layer. A list may hold the same index
        /// twice, since AddMeshInstance does not check.
        /// </summary>
        public Dictionary<int, List<int>> MeshInstances;

        public Layer()
        {
            Name = "";
            Visibility = true;
            MeshInstances = new Dictionary<int, List<int>>();
            ProjectId = Guid.Empty;
            Id = Guid.NewGuid();
        }

        public Layer(string name, bool visibility)
        {
            Name = name;
            Visibility = visibility;
            ProjectId = Guid.Empty;
            Id = Guid.NewGuid();
            MeshInstances = new Dictionary<int, List<int>>();
        }

        public Layer(Guid projectId, string name, bool visibility)
        {
            Name = name;
            Visibility = visibility;
            ProjectId = projectId;
            Id = Guid.NewGuid();
            MeshInstances = new Dictionary<int, List<int>>();
        }

        public void AddMeshInstance(int meshIndex, int instanceIndex)
        {
            if (!MeshInstances.ContainsKey(meshIndex))
            {
                MeshInstances[meshIndex] = new List<int>();
            }
            MeshInstances[meshIndex].Add(instanceIndex);
        }

        /// <summary>
        /// Returns how many instances were removed along with the mesh key, or -1 when the mesh was
        /// not in the layer. For example, mesh 3 holding [5, 7] returns 2, and key 3 disappears.
        /// </summary>
        public int ClearMeshInstances(int meshIndex)
        {
            int numInstances = -1;
            if (MeshInstances.ContainsKey(meshIndex))
            {
                numInstances = MeshInstances[meshIndex].Count;
                MeshInstances[meshIndex].Clear();
                MeshInstances.Remove(meshIndex);
            }
            return numInstances;
        }

        public LayerTable ToLayerTable()
        {
            return new LayerTable
            {
                Name = Name,
                Visibility = Visibility,
                Id = Id == Guid.Empty ? Guid.NewGuid() : Id,
                ProjectId = ProjectId,
                Data = JsonConvert.SerializeObject(this)
            };
        }

        /// <summary>
        /// The binary form is the name followed by the two Guids as 16 bytes each. Visibility and
        /// MeshInstances are not written.
        /// </summary>
        public void WriteData(System.IO.BinaryWriter writer, bool isPipe =false)
        {
            writer.WriteUTF8String(Name);
            writer.Write(Id.ToByteArray());
            writer.Write(ProjectId.ToByteArray());
        }

        /// <summary>
        /// When this object comes from GetUninitializedObject, Visibility stays false and
        /// MeshInstances stays null, because only the three written fields are read back.
        /// </summary>
        public void GetData(System.IO.BinaryReader reader, bool isPipe = false)
        {
            Name = reader.ReadUTF8String();
            Id = new Guid(reader.ReadBytes(16));
            ProjectId = new Guid(reader.ReadBytes(16));
        }
    }
}
