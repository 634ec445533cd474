using System;
using System.Collections.Generic;

namespace WelmeTor.Integration.Revit.Exporter
{
	/// <summary>
	/// Helper class to compile a list of Layers used by the export. Each layer holds the
	/// mesh instances that were added to it.
	/// </summary>
	internal class LayerFinder
	{
		/// <summary>
		/// A list of layer names and corresponding layer information
		/// </summary>
		private readonly Dictionary<string, WelmeTor.Format.Resources.Layer> _layers = new Dictionary<string, WelmeTor.Format.Resources.Layer>();

		/// <summary>
		/// Copy layers data to the specified WelmeTor document
		/// </summary>
		/// <param name="welmetor">WelmeTor document the layers should be copied to.</param>
		public void CopyLayers(WelmeTor.Format.WelmeTor welmetor)
		{
			// Layers are added in the dictionary's enumeration order. Nothing sorts them.
			foreach (WelmeTor.Format.Resources.Layer layer in _layers.Values)
				welmetor.AddLayer(layer);
		}

		/// <summary>
		/// The first call for a name creates the layer, and later calls only append mesh instances
		/// to it. Host layers are keyed by the bare layer name.
		/// </summary>
		public void AddLayer(string layerName, int meshIndex, int instanceIndex)
		{
			if (!_layers.ContainsKey(layerName))
				_layers[layerName] = new WelmeTor.Format.Resources.Layer(layerName, true);
			_layers[layerName].AddMeshInstance(meshIndex, instanceIndex);
		}

		public void AddLayer(string layerName, System.Guid projectId, int meshIndex, int instanceIndex)
		{
			// Guid.Empty stands for the host project, which uses the bare-name key. Any other
			// project gets its own layer even when the layer names match.
			if (projectId == System.Guid.Empty)
			{
				AddLayer(layerName, meshIndex, instanceIndex);
				return;
			}
			// Key is the GUID text, a space, then the name. DeleteMeshInLayer must build the same
			// key to find the layer.
			string key = projectId.ToString() + " " + layerName;
			if (!_layers.ContainsKey(key))
				_layers[key] = new WelmeTor.Format.Resources.Layer(projectId, layerName, true);
			_layers[key].AddMeshInstance(meshIndex, instanceIndex);
		}

		/// <summary>
		/// Clear the mesh instances of the given mesh from the matching layer
		/// </summary>
		/// <returns>The result of clearing the layer's mesh instances, or -1 when the layer is not found</returns>
		public int DeleteMeshInLayer(string layerName, Guid projectId, int meshIndex)
		{
			// -1 is returned when no layer matches the key. Otherwise the value returned by
			// ClearMeshInstances is passed through.
			int instanceIndex = -1;

			string key = layerName;
			if (projectId != System.Guid.Empty)
				key = projectId.ToString() + " " + layerName;

			if (_layers.ContainsKey(key))
				instanceIndex = _layers[key].ClearMeshInstances(meshIndex);

			return instanceIndex;
		}

		public IEnumerable<string> GetLayerNames()
		{
			// This returns the dictionary's live key collection, including GUID-prefixed keys for
			// linked projects. Adding a layer while a caller is enumerating it throws
			// InvalidOperationException.
			return _layers.Keys;
		}
	}
}
