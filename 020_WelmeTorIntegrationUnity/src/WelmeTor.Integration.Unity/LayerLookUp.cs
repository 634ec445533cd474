/*
 * Keeps a static registry, filled by Read from a binary stream, of projects keyed by project id
 * and of layers keyed by layer GUID. Lookups take a layer name whose trimmed first 36 characters
 * form a GUID, then go from the layer to its ProjectId to the project. They return empty or
 * fallback results whenever Active is false or any step finds nothing. IsValidMergedProject is
 * true once more than one project is loaded.
 */
using System;
using System.Collections.Generic;
using WelmeTor.Format;
using WelmeTor.Format.Resources;

namespace WelmeTor.Integration.Unity
{
	public class ProjectHolder
	{
		//Note that LayerGuidList is initialized within LayerLookUp's read function
		//While Manifest is not initialized
		//This is to support legacy things
		public Manifest Manifest;
		public readonly List<Guid> LayerGuidList = new List<Guid>();

		public ProjectHolder()
		{
			
		}

		public ProjectHolder(Manifest _manifest)
		{ 
			Manifest = _manifest;
		}
		
	}
	public class LayerLookUp
	{
		public readonly static Dictionary<Guid, ProjectHolder> _ProjectIdToProjectHolderMap = new Dictionary<Guid, ProjectHolder>();
		public readonly static Dictionary<Guid, Layer> _LayerGuidToLayerMap = new Dictionary<Guid, Layer>();
	  
		public static bool Active = false;

		public static bool IsValidMergedProject
		{
			get 
			{ 
				var result = _ProjectIdToProjectHolderMap.Count > 1;
				return result;
			}
		}

		/// <summary>
		/// A hyphenated GUID is 36 characters, so any trailing text is cut off before parsing; a
		/// null name or text that cannot be parsed lands in the catch and yields Guid.Empty.
		/// </summary>
		public static Guid GetLayerGuidFromLayerName(string layerGuidName)
		{
			if (!Active)
				return Guid.Empty;
			try
			{
				var guidString = layerGuidName.Trim();
				if (guidString.Length > 36)
				{
					guidString = guidString.Substring(0, 36);
				}

				return new Guid(guidString);
			}
			catch (Exception)
			{
				return Guid.Empty;
			}
		}

		public static Layer GetLayer(string layerGuidName)
		{
			if (!Active)
				return null;

			return GetLayer(GetLayerGuidFromLayerName(layerGuidName));
		}
		
		public static Layer GetLayer(Guid layerGuid)
		{
			if (!Active)
				return null;
			if ((layerGuid == Guid.Empty) || !_LayerGuidToLayerMap.ContainsKey(layerGuid))
				return null;

			return _LayerGuidToLayerMap[layerGuid];
		}

		public static ProjectHolder GetProject(string layerGuidName)
		{
			if (!Active)
				return null;

			return GetProject(GetLayerGuidFromLayerName(layerGuidName));
		}

		/// <summary>
		/// Returns null when Active is false, when the GUID is empty or unknown, when the layer has
		/// no ProjectId, or when that project was not read.
		/// </summary>
		public static ProjectHolder GetProject(Guid layerGuid)
		{
			if (!Active)
				return null;

			if ((layerGuid == Guid.Empty) || !_LayerGuidToLayerMap.ContainsKey(layerGuid))
				return null;

			var layer = _LayerGuidToLayerMap[layerGuid];

			if ((layer == null) || (layer.ProjectId == Guid.Empty) || !_ProjectIdToProjectHolderMap.ContainsKey(layer.ProjectId))
				return null;

			return _ProjectIdToProjectHolderMap[layer.ProjectId];
		}

		public static string GetProjectName(string layerGuidName)
		{
			if(!Active)
				return null;
		
			return GetProjectName(GetLayerGuidFromLayerName(layerGuidName));
		}

		/// <summary>
		/// Gives an empty string when inactive, when the project is unknown or when its manifest is
		/// null, whereas the string overload returns null when inactive.
		/// </summary>
		public static string GetProjectName(Guid layerGuid)
		{
			if (!Active)
				return "";
		
			var project = GetProject(layerGuid);
			if (project == null)
				return "";
			if (project.Manifest == null) //happens when legacy files are loaded
				return "";
			
			return project.Manifest.FileName;
		}

		/// <summary>
		/// Falls back to the given name when no layer is found, so names that cannot be parsed pass
		/// through unchanged.
		/// </summary>
		public static string GetLayerName(string layerGuidName)
		{
			if(!Active)
				return layerGuidName;

			var layer = GetLayer(GetLayerGuidFromLayerName(layerGuidName));
			if (layer == null)
				return layerGuidName;

			return layer.Name;
		}

		/// <summary>
		/// The stream holds an Int32 project count, then a 16-byte id and manifest data for each
		/// project, followed by an Int32 layer count, then a 16-byte GUID and layer data for each
		/// layer. Both maps are cleared first, so each call replaces the previous registry; Active
		/// is not changed here.
		/// </summary>
		public static void Read(System.IO.BinaryReader reader)
		{
			_ProjectIdToProjectHolderMap.Clear();
			_LayerGuidToLayerMap.Clear();

			var projectCount = reader.ReadInt32();
			for (int j = 0; j < projectCount; j++)
			{
				var projectId = new Guid(reader.ReadBytes(16));
			   
				var manifest = new Manifest(null);
				manifest.GetData(reader, false);
			   
				_ProjectIdToProjectHolderMap[projectId] = new ProjectHolder(manifest);
			}

			var layerCount = reader.ReadInt32();

			for (int j = 0; j < layerCount; j++)
			{
				var layerGuid = new Guid(reader.ReadBytes(16));

				var layer = new Layer();
				layer.GetData(reader, false);
				
				if(layer == null)
					continue;
				// A skipped layer's data has already been read, so the stream stays aligned for
				// the next layer.
				if(layer.ProjectId == Guid.Empty)
					continue;
				if(!_ProjectIdToProjectHolderMap.ContainsKey(layer.ProjectId))
					continue;
				
				_LayerGuidToLayerMap[layerGuid] = layer;
				// The map is keyed by the GUID read from the stream, while the project's list
				// receives layer.Id.
				_ProjectIdToProjectHolderMap[layer.ProjectId].LayerGuidList.Add(layer.Id);

			}
			
		}
	}
}
