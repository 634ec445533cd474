/*
 * Groups mesh/instance index pairs into named layers, keyed by name or by project id plus name,
 * and copies every layer into the output object.
 */
using System;
using System.Collections.Generic;

namespace WelmeTor.Integration.Revit.Exporter
{
	class LayerFinder
	{
		public void CopyLayers(Format.WelmeTor welmetor)
		{
			foreach (var layer in _layers.Values)
				welmetor.AddLayer(layer);
		}

		/// <summary>
		/// Creates the layer on first use, so repeated calls with one name add their pairs to a
		/// single layer.
		/// </summary>
		public void AddLayer(string layerName, int meshIndex, int instanceIndex)
		{
			if (!_layers.ContainsKey(layerName))
				_layers[layerName] = new Format.Resources.Layer(layerName, true);

			_layers[layerName].AddMeshInstance(meshIndex, instanceIndex);
		}

		public void AddLayer(string layerName, Guid projectId, int meshIndex, int instanceIndex)
		{
			// An empty project id falls back to the name-only key, so those pairs merge with
			// layers added by name alone. Otherwise the key is the id text, a space, then the
			// name.
			if (projectId == Guid.Empty)
			{
				AddLayer(layerName, meshIndex, instanceIndex);
				return;
			}
			string projectString = projectId.ToString() + " " + layerName;
			if (!_layers.ContainsKey(projectString))
				_layers[projectString] = new Format.Resources.Layer(projectId, layerName, true);

			_layers[projectString].AddMeshInstance(meshIndex, instanceIndex);
		}

		public int DeleteMeshInLayer(string layerName, Guid projectId, int meshIndex)
		{
			// Returns -1 when no layer has the key, which is built as in AddLayer; otherwise
			// returns what ClearMeshInstances reports.
			int result = -1;
			string projectString = layerName;
			if (projectId != Guid.Empty)
				projectString = projectId.ToString() + " " + layerName;
			if (_layers.ContainsKey(projectString))
				result = _layers[projectString].ClearMeshInstances(meshIndex);
			return result;
		}

		public IEnumerable<string> GetLayerNames()
		{
			return _layers.Keys;
		}

		private readonly Dictionary<string, Format.Resources.Layer> _layers = new Dictionary<string, Format.Resources.Layer>();
	}
}
