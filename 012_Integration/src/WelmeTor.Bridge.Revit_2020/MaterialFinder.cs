/*
 * Collects the Revit material and light nodes met during an export into dictionaries of Material
 * records, turning each Revit appearance asset into a nested JSON tree, and finally copies them
 * and the gathered texture assets into the WelmeTor output. AddMaterial and AddLight are called
 * per node; a material's first visit builds its record, and later visits only log and adjust
 * CurrentMaterialId. Appearance assets are walked recursively by ToExportingJsonNode, which tries
 * each AssetProperty subtype in a fixed order, and bitmap string properties pass their paths to
 * the shared AssetFinder. Materials whose appearance names a decal element are recorded in
 * DecalElementIdToMaterialId and hand CurrentMaterialId back to its previous value. CopyMaterials
 * copies only what has been gathered so far, so it belongs after all nodes are visited.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using WelmeTor.Format;
using WelmeTor.Json;
using WelmeTor.Format.Resources;
using WelmeTor.Integration.Revit.Utility;

namespace WelmeTor.Integration.Revit.Exporter
{
	internal class MaterialFinder
	{
		/// <summary>
		/// Starts at the integer value of InvalidElementId; AddMaterial sets it to the visited
		/// node's id but restores the previous id for decal materials, so a decal material is never
		/// left current after AddMaterial returns.
		/// </summary>
		public int CurrentMaterialId = ElementId.InvalidElementId.IntegerValue;
		/// <summary>
		/// Ids of materials found to be decals, checked on repeat visits so those visits also
		/// restore CurrentMaterialId.
		/// </summary>
		private readonly List<ElementId> _decalMaterialIds = new List<ElementId>();
		/// <summary>
		/// Keyed by the material's integer element id; one record per material.
		/// </summary>
		private readonly Dictionary<int, WelmeTor.Format.Resources.Material> _materials = new Dictionary<int, WelmeTor.Format.Resources.Material>();
		/// <summary>
		/// Keyed by the LightNode's hash code rather than an element id.
		/// </summary>
		private readonly Dictionary<int, WelmeTor.Format.Resources.Material> _lights = new Dictionary<int, WelmeTor.Format.Resources.Material>();
		private readonly AssetFinder _assetFinder = new AssetFinder();

		/// <summary>
		/// Maps a decal element id to the material whose appearance references it; filled only by
		/// CheckForDecal.
		/// </summary>
		public Dictionary<ElementId, ElementId> DecalElementIdToMaterialId = new Dictionary<ElementId, ElementId>();

		public void CopyMaterials(Format.WelmeTor welmetor)
		{
			welmetor.AddMaterials(_materials.Select(d => d.Value).ToArray());
			welmetor.AddLights(_lights.Select(d => d.Value).ToArray());
			_assetFinder.CopyAssets(welmetor);
		}

		public void AddMaterial(ExportSettings exportSettings, MaterialNode node)
		{
			// The prior id is kept so a decal material can give it back below.
			var currentId = CurrentMaterialId;
			CurrentMaterialId = node.MaterialId.IntegerValue;
			// A repeat visit rebuilds nothing; it only undoes the id switch when the material was
			// already marked as a decal.
			if (_materials.ContainsKey(node.MaterialId.IntegerValue))
			{
				ExportContext.LogWriter(ExportContext.currentIndentation, $"[AddMaterial] _materials database already contains [MaterialId:{node.MaterialId}]");
				if (_decalMaterialIds.Contains(node.MaterialId))
				{
					CurrentMaterialId = currentId;
				}
				return;
			}

			var material = DocumentUtility.FindMaterial(exportSettings.Document, exportSettings.LinkedDocuments, node);

			var color = new JsonArray();
			// A missing or invalid colour falls back to white; otherwise the byte channels are
			// stored as floats, e.g. red 128 becomes 128f.
			if (node.Color == null || !node.Color.IsValid)
			{
				color.Add(new JsonValue(255f));
				color.Add(new JsonValue(255f));
				color.Add(new JsonValue(255f));
			}
			else
			{
				color.Add(new JsonValue((float)node.Color.Red));
				color.Add(new JsonValue((float)node.Color.Green));
				color.Add(new JsonValue((float)node.Color.Blue));
			}

			var generic = new JsonObject();
			generic["Color"] = color;
			generic["Transparency"] = new JsonValue((float)node.Transparency);
			generic["Glossiness"] = new JsonValue((float)node.Glossiness);
			generic["Smoothness"] = new JsonValue((float)node.Smoothness);

			var data = new JsonObject();
			data["Generic"] = generic;

			// The name comes from the document material when one is found, else from the node. The
			// record is stored before appearance handling, so the early return below still leaves
			// a record holding only the Generic data.
			_materials[node.MaterialId.IntegerValue] = new WelmeTor.Format.Resources.Material
			{
				Name = material == null ? node.NodeName : material.Name,
				Id = node.MaterialId.IntegerValue,
				Source = new Format.Source
				{
					Type = Format.Source.Types.Revit,
					Version = "2020"
				},
				Data = data
			};

			// An overridden appearance takes precedence over the node's own appearance.
			var userAssetContainer = node.HasOverriddenAppearance
				? node.GetAppearanceOverride()
				: node.GetAppearance();

			// An empty container is swapped for the application's appearance asset with the same
			// LibraryName and Name; if none matches, the empty container is kept.
			if (userAssetContainer != null && userAssetContainer.Size == 0)
			{
				foreach (var asset in exportSettings.Document.Application.GetAssets(AssetType.Appearance))
				{
					if (userAssetContainer.LibraryName == asset.LibraryName && userAssetContainer.Name == asset.Name)
					{
						userAssetContainer = asset;
						break;
					}
				}
			}

			if (userAssetContainer == null)
				return;
			// Only the "Value" part is kept, i.e. the asset's property map, and passing
			// _assetFinder makes bitmap paths inside it get registered as texture assets.
			_materials[node.MaterialId.IntegerValue].Data["Appearance"] = ToExportingJsonNode(userAssetContainer, _assetFinder)["Value"];
			// The decal check reads the Appearance just stored, so it must follow the line above.
			if (CheckForDecal(node.MaterialId, _materials[node.MaterialId.IntegerValue].Data))
			{
				_decalMaterialIds.Add(node.MaterialId);
				CurrentMaterialId = currentId;
			}
			// Runs for every material that reaches this point, decal or not.
			AddStandardMaterialData(_materials[node.MaterialId.IntegerValue], node.MaterialId.IntegerValue);
		}

		public void AddLight(LightNode node, WelmeTor.Format.Resources.Geometry.Transform transform)
		{
			if (node == null) { return; }

			// Duplicates are detected only when two nodes report the same hash code.
			var nodeId = node.GetHashCode();
			if (_lights.ContainsKey(nodeId))
			{
				ExportContext.LogWriter(ExportContext.currentIndentation, $"[AddMaterial] _lights database already contains [lightId:{nodeId}]");
				return;
			}

			var transformObj = new JsonObject();

			// Flattens the 4x4 transform into "row,col" keys; index 6 gives row 6/4 = 1, column
			// 6%4 = 2, key "1,2".
			for (int index = 0; index < 16; index++)
			{
				transformObj[(index / 4) + "," + (index % 4)] = new JsonValue(transform[index / 4, index % 4]);
			}

			var data = new JsonObject();
			// No AssetFinder is passed, so string properties are stored as they are and no
			// textures are registered for lights.
			data["Info"] = ToExportingJsonNode(node.GetAsset(), null)["Value"];
			data["Transform"] = transformObj;

			_lights.Add(nodeId, new WelmeTor.Format.Resources.Material
			{
				Name = node.NodeName,
				Id = nodeId,
				Source = new Format.Source
				{
					Type = Format.Source.Types.Revit,
					Version = "2020"
				},
				Data = data
			});
		}

		/// <summary>
		/// Follows the keys in order and returns the object reached, or null (after logging via
		/// loggerString with the key in place of {0}) at the first null level or missing key.
		/// </summary>
		public JsonObject GetNestedMaterialDataObject(
			JsonObject data,
			List<string> path,
			string loggerString = "[GetNestedMaterialDataObject] Return at '{0}' check")
		{
			// Helper method to access nested json.
			var returnData = data;
			foreach (var key in path)
			{
				try
				{
					if (returnData == null || !returnData.ContainsKey(key))
					{
						ExportContext.LogWriter(
							ExportContext.currentIndentation,
							string.Format(loggerString, key) + $" [currentIsNull:{returnData == null}/key:{key}/ContainsKey:{returnData?.ContainsKey(key)}]");
						return null;
					}
					// Any exception from indexing or AsObject is swallowed, leaving returnData at
					// its previous level for the next key.
					returnData = returnData[key].AsObject;
				}
				catch { }
			}

			return returnData;
		}

		/// <summary>
		/// Returns true only when the appearance holds the decal-1 → ConnectedValues →
		/// DecalAppearance chain and a decalelementId whose Value is a valid element id; on success
		/// it also records the decal mapping.
		/// </summary>
		public bool CheckForDecal(ElementId materialId, JsonObject data)
		{
			if (data == null || !data.ContainsKey("Appearance"))
			{
				ExportContext.LogWriter(
					ExportContext.currentIndentation,
					"[CheckForDecal] Return at Appearance check");
				return false;
			}

			var appearanceData = data["Appearance"].AsObject;
			var path = new List<string> { "decal-1", "ConnectedValues", "DecalAppearance" };
			if (GetNestedMaterialDataObject(appearanceData, path, "[CheckForDecal] Return at '{0}' check") == null)
			{
				return false;
			}

			if (appearanceData == null || !appearanceData.ContainsKey("decalelementId"))
			{
				ExportContext.LogWriter(
					ExportContext.currentIndentation,
					"[CheckForDecal] Return at decalelementId check");
				return false;
			}

			var elementIdData = appearanceData["decalelementId"].AsObject;

			if (elementIdData == null || !elementIdData.ContainsKey("Value"))
			{
				ExportContext.LogWriter(
					ExportContext.currentIndentation,
					"[CheckForDecal] Return at decalelementId Value check");
				return false;
			}

			// The Value entry is read as an int to rebuild the element id.
			var elementId = new ElementId(elementIdData["Value"].AsIntValue);

			if (elementId == ElementId.InvalidElementId)
			{
				ExportContext.LogWriter(
					ExportContext.currentIndentation,
					"[CheckForDecal] Return at elementId check");
				return false;
			}

			// The indexer overwrites, so when two materials name the same decal element the later
			// one wins.
			DecalElementIdToMaterialId[elementId] = materialId;
			ExportContext.LogWriter(
				ExportContext.currentIndentation,
				$"[CheckForDecal] Adding Decal [ElementId:{elementId}/MaterialId:{materialId}]");

			return true;
		}

		private void AddStandardMaterialData(WelmeTor.Format.Resources.Material material, int materialId)
		{
			material.GetStandardData(materialId);
		}

		/// <summary>
		/// Builds {"Value": ..., "ConnectedValues": {name: node}} and omits whichever part is
		/// empty; with both empty it returns a null JsonValue. A float property of 0.5 with no
		/// connections gives {"Value": 0.5}.
		/// </summary>
		public JsonNode ToExportingJsonNode(
			AssetProperty prop,
			AssetFinder textureFinder = null)
		{
			var value = ToJsonNode(prop, textureFinder);

			var connectedValues = new JsonObject();
			foreach (AssetProperty connectedProp in prop.GetAllConnectedProperties())
			{
				connectedValues[connectedProp.Name] = ToExportingJsonNode(connectedProp, textureFinder);
			}

			if (value == null && connectedValues.Count == 0)
			{
				// Value is empty, no connected values.
				return new JsonValue((string)null);
			}

			var retVal = new JsonObject();

			if (value != null)
			{
				retVal["Value"] = value;
			}

			if (connectedValues.Count > 0)
			{
				retVal["ConnectedValues"] = connectedValues;
			}

			return retVal;
		}

		private JsonNode ToJsonNode(AssetProperty prop, AssetFinder textureFinder = null)
		{
			// The first converter that returns true supplies the value and the rest are not tried;
			// if none matches, the property yields null.
			if (GetValue(prop, out var value, textureFinder) ||
			    GetFloatArray(prop, out value) ||
			    GetProperties(prop, out value, textureFinder) ||
			    GetList(prop, out value, textureFinder) ||
			    GetDoubleArray2D(prop, out value) ||
			    GetDoubleArray3D(prop, out value) ||
			    GetDoubleArray4D(prop, out value) ||
			    GetDouble44(prop, out value) ||
			    GetAsset(prop, out value, textureFinder) ||
			    GetReference(prop, out value, textureFinder))
			{
				return value;
			}

			return null;
		}

		private static bool GetValue(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
		{
			// Starts as a null JsonValue; each matching scalar type sets it, and a value still
			// null at the end means no scalar type matched.
			value = new JsonValue((string)null);
			var propInt = prop as AssetPropertyInteger;
			if (propInt != null)
			{
				value.AsValue.SetValue((float)propInt.Value);
			}
			var propInt64 = prop as AssetPropertyInt64;
			if (propInt64 != null)
			{
				value.AsValue.SetValue((float)propInt64.Value);
			}
			var propUint64 = prop as AssetPropertyUInt64;
			if (propUint64 != null)
			{
				value.AsValue.SetValue((float)propUint64.Value);
			}
			var propFloat = prop as AssetPropertyFloat;
			if (propFloat != null)
			{
				value.AsValue.SetValue(propFloat.Value);
			}
			var propDouble = prop as AssetPropertyDouble;
			if (propDouble != null)
			{
				value.AsValue.SetValue((float)propDouble.Value);
			}
			var propBoolean = prop as AssetPropertyBoolean;
			if (propBoolean != null)
			{
				value.AsValue.SetValue(propBoolean.Value);
			}
			var propEnum = prop as AssetPropertyEnum;
			if (propEnum != null)
			{
				value.AsValue.SetValue((float)propEnum.Value);
			}
			var propDistance = prop as AssetPropertyDistance;
			if (propDistance != null)
			{
				// The distance is converted from its display unit into Revit internal units before
				// storing.
				value.AsValue.SetValue((float)UnitUtils.ConvertToInternalUnits(propDistance.Value, propDistance.DisplayUnitType));
			}
			var propTime = prop as AssetPropertyTime;
			if (propTime != null)
			{
				// Stored as the long date string of the UTC time, so the time of day is dropped.
				value.AsValue.SetValue(propTime.Value.ToUniversalTime().ToLongDateString());
			}
			var propString = prop as AssetPropertyString;
			if (propString != null)
			{
				if (textureFinder == null)
				{
					// The result of SetValue replaces value, unlike the numeric branches, which
					// set it in place.
					value = value.AsValue.SetValue(propString.Value);
				}
				else if (prop.Name == "unifiedbitmap_Bitmap" || prop.Name == "bumpmap_Bitmap")
				{
					// Bitmap properties are passed to the AssetFinder, and the entries it returns
					// are joined with "|" into one string.
					value = value.AsValue.SetValue(string.Join("|", textureFinder.AddAssets(propString.Value)));
				}
				else
				{
					value = value.AsValue.SetValue(propString.Value);
				}
			}

			if (!value.AsValue.IsNull)
			{
				return true;
			}

			value = null;
			return false;
		}

		private static bool GetFloatArray(AssetProperty prop, out JsonNode value)
		{
			var floatArray = prop as AssetPropertyFloatArray;
			if (floatArray == null)
			{
				value = null;
				return false;
			}
			
			value = new JsonArray();
			// Each float is copied in order into a JSON array.
			foreach (var val in floatArray.GetValue())
			{
				value.AsArray.Add(new JsonValue(val));
			}

			return true;
		}

		private bool GetProperties(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
		{
			var properties = prop as AssetProperties;
			if (properties == null)
			{
				value = null;
				return false;
			}

			value = new JsonObject();
			// Children are keyed by name, so a later child with a duplicate name replaces an
			// earlier one.
			for (var index = 0; index < properties.Size; index++)
			{
				value[properties.Get(index).Name] = ToExportingJsonNode(properties.Get(index), textureFinder);
			}

			return true;
		}

		private bool GetList(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
		{
			var list = prop as AssetPropertyList;
			if (list == null)
			{
				value = null;
				return false;
			}
			value = new JsonObject();
			// Children are keyed by name as in GetProperties, each converted recursively.
			for (var index = 0; index < list.GetValue().Count; index++)
			{
				value[list.GetValue()[index].Name] = ToExportingJsonNode(list.GetValue()[index], textureFinder);
			}

			return true;
		}

		private static bool GetDoubleArray2D(AssetProperty prop, out JsonNode value)
		{
			var da = prop as AssetPropertyDoubleArray2d;
			if (da == null)
			{
				value = null;
				return false;
			}

			value = new JsonArray();
			var doubles = da.Value;
			// Copies Size entries, each narrowed from double to float.
			for (var j = 0; j < doubles.Size; j++)
			{
				value.AsArray.Add(new JsonValue((float)doubles[j]));
			}

			return true;
		}

		private static bool GetDoubleArray3D(AssetProperty prop, out JsonNode value)
		{
			var da = prop as AssetPropertyDoubleArray3d;
			if (da == null)
			{
				value = null;
				return false;
			}
			value = new JsonArray();
			// The doubles are narrowed to float in order.
			foreach (var val in da.GetValueAsDoubles())
			{
				value.AsArray.Add(new JsonValue((float)val));
			}

			return true;
		}

		private static bool GetDoubleArray4D(AssetProperty prop, out JsonNode value)
		{
			var da = prop as AssetPropertyDoubleArray4d;
			if (da == null)
			{
				value = null;
				return false;
			}
			value = new JsonArray();
			foreach (var val in da.GetValueAsDoubles())
			{
				value.AsArray.Add(new JsonValue((float)val));
			}

			return true;
		}

		private static bool GetDouble44(AssetProperty prop, out JsonNode value)
		{
			var da = prop as AssetPropertyDoubleMatrix44;
			if (da == null)
			{
				value = null;
				return false;
			}
			value = new JsonArray();
			var doubles = da.Value;
			// The matrix entries are copied as a flat array of Size floats.
			for (var j = 0; j < doubles.Size; j++)
			{
				value.AsArray.Add(new JsonValue((float)doubles[j]));
			}

			return true;
		}

		private bool GetAsset(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
		{
			var asset = prop as Asset;
			if (asset == null)
			{
				value = null;
				return false;
			}

			value = new JsonObject();
			// Each sub-property is converted recursively and keyed by name.
			for (var index = 0; index < asset.Size; index++)
			{
				value[asset.Get(index).Name] = ToExportingJsonNode(asset.Get(index), textureFinder);
			}

			return true;
		}

		private bool GetReference(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
		{
			var reference = prop as AssetPropertyReference;
			if (reference == null)
			{
				value = null;
				return false;
			}
			value = new JsonObject();
			// A reference has no value of its own, so only its connected properties are exported.
			foreach (AssetProperty connectedProp in reference.GetAllConnectedProperties())
			{
				value[connectedProp.Name] = ToExportingJsonNode(connectedProp, textureFinder);
			}

			return true;
		}

		/// <summary>
		/// Delegates to the AssetFinder so texture libraries are known before bitmaps are looked
		/// up.
		/// </summary>
		public void AddTextureLibrariesFromRevitIni()
		{
			_assetFinder.AddTextureLibrariesFromRevitIni();
		}
	}
}
