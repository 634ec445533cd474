/*
 * Turns Revit materials into exported material records. Each entry point builds a JSON object with
 * a "Generic" block (color, transparency, glossiness, smoothness) and an "Appearance" tree made by
 * walking the rendering asset recursively. It then converts that object through MaterialConverter
 * and stores the result in ExportDataHolder's maps, keyed by Revit element id. AddMaterial serves
 * MaterialNode callbacks and AddMaterialFromRevitMaterial takes a Material directly. Bitmap names
 * met during the walk go to one shared AssetFinder, which CopyMaterials later tells to copy its
 * assets. Decal materials are recorded so their decal element id maps back to them, and during a
 * live-link update each converted material is queued and its id leaves the pending create or
 * update list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using WelmeTor.Json;
using WelmeTor.Plugin.Revit.Utility;

namespace WelmeTor.Plugin.Revit.Exporter
{
    internal class MaterialFinder
    {
        /// <summary>
        /// Shared by every material this finder converts, so bitmap names from all of them collect
        /// in one place until CopyMaterials runs.
        /// </summary>
        private readonly AssetFinder _assetFinder = new AssetFinder();
        /// <summary>
        /// Ids of materials whose appearance carries a decal; AddMaterial checks it to avoid making
        /// a decal material the current one.
        /// </summary>
        private readonly List<ElementId> _decalMaterialIds = new List<ElementId>();

        public void CopyMaterials()
        {
            _assetFinder.CopyAssets();
        }

        public void AddMaterialFromRevitMaterial(Document document, List<Document> linkedDocuments,  Material material)
        {
            // The asset element is looked up in the host and linked documents; the pattern match
            // also fails on null, so a missing or non-appearance element ends the call with
            // nothing stored.
            if (!(DocumentUtility.FindElement(document, linkedDocuments, material.AppearanceAssetId) is AppearanceAssetElement materialAppearanceAssetElement)) return;

            var materialAppearanceAsset = materialAppearanceAssetElement.GetRenderingAsset();
            
            // An asset with zero properties is swapped for the application's library appearance
            // asset with the same library name and name; if no such asset exists the empty one is
            // kept.
            if (materialAppearanceAsset != null && materialAppearanceAsset.Size == 0)
            {
                var asset = document.Application.get_Assets(AssetType.Appearance).Cast<Asset>().ToList()
                .Find(a => materialAppearanceAsset.LibraryName == a.LibraryName
                && materialAppearanceAsset.Name == a.Name);
                if (asset != null)
                {
                    materialAppearanceAsset = asset;
                }
            }
            if (materialAppearanceAsset == null)
            {
                return;
            }
            
            var data = new JsonObject();

            {
                var generic = new JsonObject();
                {
                    // Revit color channels are written as floats in 0–255, so red 128 becomes
                    // 128.0; a null or invalid color falls back to white (255, 255, 255).
                    generic["Color"] = material.Color != null && material.Color.IsValid ? new JsonArray(){
                        new JsonValue((float)material.Color.Red),
                        new JsonValue((float)material.Color.Green),
                        new JsonValue((float)material.Color.Blue),
                    } : new JsonArray() { new JsonValue(255f), new JsonValue(255f), new JsonValue(255f) };
                    generic["Transparency"] = new JsonValue((float)material.Transparency);
                    generic["Glossiness"] = new JsonValue((float)material.Shininess);
                    generic["Smoothness"] = new JsonValue((float)material.Smoothness);
                }
                data["Generic"] = generic;
            }
            // ToExportingJsonNode wraps the asset as {"Value": …, "ConnectedValues": …}; only the
            // "Value" part, the property tree, is kept as "Appearance".
            data["Appearance"] = ToExportingJsonNode(materialAppearanceAsset, _assetFinder)["Value"];

            var newMaterialId = material.Id.IntegerValue;
            var materialName = material.Name;
            var materialVersion = "2015";
            // The raw JSON is built from the same data object and handed to the converter with the
            // container.
            var rawJson = WelmeTor.FileStream.MaterialConverter.MaterialConverter.GenerateRawJson(SourceType.Revit, newMaterialId, materialName, materialVersion, data);

            // Any exception from conversion or registration is swallowed, so a material that fails
            // to convert is simply absent from the maps and the caller sees a normal return.
            try
            {
                var materialDataContainer = new FileStream.MaterialConverter.MaterialDataContainer()
                {
                    Name = material.Name,
                    Version = "2015",
                    Type = SourceType.Revit,
                    Data = data
                };
                var standardMaterial = FileStream.MaterialConverter.MaterialConverter.ConvertMaterialContainerToMaterial(materialDataContainer, newMaterialId, rawJson, ExportDataHolder.ProjectGuid);
                // Besides reporting a decal, this call records the decal element id → material id
                // mapping.
                if (AddDecalElementId(material.Id, materialDataContainer.Data))
                {
                    _decalMaterialIds.Add(material.Id);
                }
                // Two maps are filled: converted id to converted material, and Revit material id
                // to converted id; a repeat export of the same id overwrites both entries.
                ExportDataHolder._MaterialIdToMaterialMap[standardMaterial.Id] = standardMaterial;
                ExportDataHolder._MaterialGuidMap[material.Id] = standardMaterial.Id;

                if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
                {
                    // Log suppression is forced off while the material is queued and restored
                    // afterwards, so the caller's setting survives.
                    var suppressLogState = Logger.ForceSuppressLog;
                    Logger.ForceSuppressLog = false;
                    ExportDataHolder.LiveLinkUpdater.MaterialUpdateList.Add(standardMaterial);
                    // The id is removed from the create list when it is there, otherwise from the
                    // update list.
                    if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementCreate(material.Id))
                    {
                        ExportDataHolder.LiveLinkUpdater.ElementIdCreateList.Remove(material.Id);
                    }
                    else
                    {
                        ExportDataHolder.LiveLinkUpdater.ElementIdUpdateList.Remove(material.Id);
                    }

                    Logger.ForceSuppressLog = suppressLogState;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets ExportDataHolder.CurrentMaterialId to the node's material so later geometry is
        /// tagged with it, then converts the material once. The previous id is kept so that a decal
        /// material can hand the current slot back and geometry keeps the material it had before
        /// the decal.
        /// </summary>
        public void AddMaterial(ExportSettings exportSettings, MaterialNode node)
        {
            var prevMaterialId = ExportDataHolder.CurrentMaterialId; // backup current material id
            ExportDataHolder.CurrentMaterialId = node.MaterialId; // store current material id
            // A material already in the map is skipped unless a live-link update is running and
            // the id is allowed for processing; only then is it converted again.
            if (ExportDataHolder._MaterialGuidMap.ContainsKey(node.MaterialId) )
            {
                //If it is update flow and MaterialId is completely new then it might be updated but not yet exported
                //In case of OverriddenAppearance it causes updates on all elements rather than updated element only
                if (!ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress || ( ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress && !ExportDataHolder.AllowProcessingForElementId(node.MaterialId)))
                {
                    // A decal material that is skipped gives the current slot back to the previous
                    // material, just as on first conversion.
                    if (_decalMaterialIds.Contains(node.MaterialId))
                    {
                        ExportDataHolder.CurrentMaterialId = prevMaterialId;
                    }
                    return;
                }
            }
            // May return null, in which case the node's name stands in for the material name.
            var material = DocumentUtility.FindMaterial(exportSettings.Document, exportSettings.LinkedDocuments, node.MaterialId);
            // An overridden appearance takes precedence over the material's own.
            var materialAppearanceAsset = node.HasOverriddenAppearance
                   ? node.GetAppearanceOverride()
                   : node.GetAppearance();

            // Same empty-asset fallback as in AddMaterialFromRevitMaterial: swap for the library
            // asset with matching library name and name when one exists.
            if (materialAppearanceAsset != null && materialAppearanceAsset.Size == 0)
            {
                var asset = exportSettings.Document.Application.get_Assets(AssetType.Appearance).Cast<Asset>().ToList()
                .Find(a => materialAppearanceAsset.LibraryName == a.LibraryName
                 && materialAppearanceAsset.Name == a.Name);
                if (asset != null)
                {
                    materialAppearanceAsset = asset;
                }
            }

            if (materialAppearanceAsset == null)
            {
                return;
            }
            var data = new JsonObject();

            {
                var generic = new JsonObject();
                {
                    // Color and finish values come from the node, which can differ from the stored
                    // material when overrides apply; invalid or null color falls back to white.
                    generic["Color"] = node.Color != null && node.Color.IsValid ? new JsonArray(){
                        new JsonValue((float)node.Color.Red),
                        new JsonValue((float)node.Color.Green),
                        new JsonValue((float)node.Color.Blue),
                    } : new JsonArray() { new JsonValue(255f), new JsonValue(255f), new JsonValue(255f) };
                    generic["Transparency"] = new JsonValue((float)node.Transparency);
                    generic["Glossiness"] = new JsonValue((float)node.Glossiness);
                    generic["Smoothness"] = new JsonValue((float)node.Smoothness);
                }
                data["Generic"] = generic;
            }

            data["Appearance"] = ToExportingJsonNode(materialAppearanceAsset, _assetFinder)["Value"];

            var newMaterialId = node.MaterialId.IntegerValue;
            var materialName = material != null ? material.Name : node.NodeName;
            var materialVersion = "2015";
            var rawJson = WelmeTor.FileStream.MaterialConverter.MaterialConverter.GenerateRawJson(SourceType.Revit, newMaterialId, materialName, materialVersion, data);

            try
            {
                // Unlike AddMaterialFromRevitMaterial, this path sets no Version on the container
                // and passes null instead of the raw JSON to the converter.
                var materialDataContainer = new FileStream.MaterialConverter.MaterialDataContainer()
                {
                    Name = material != null ? material.Name : node.NodeName,
                    Type = SourceType.Revit,
                    Data = data
                };
                var standardMaterial = FileStream.MaterialConverter.MaterialConverter.ConvertMaterialContainerToMaterial(materialDataContainer, node.MaterialId.IntegerValue, null, ExportDataHolder.ProjectGuid);
                // On first conversion of a decal material the current id is restored at once, so
                // the decal never stays as the current material.
                if (AddDecalElementId(node.MaterialId, materialDataContainer.Data))
                {
                    _decalMaterialIds.Add(node.MaterialId);
                    ExportDataHolder.CurrentMaterialId = prevMaterialId; // restore previously stored MaterialId
                }
                ExportDataHolder._MaterialIdToMaterialMap[standardMaterial.Id] = standardMaterial;
                ExportDataHolder._MaterialGuidMap[node.MaterialId] = standardMaterial.Id;

                if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
                {
                    var suppressLogState = Logger.ForceSuppressLog;
                    Logger.ForceSuppressLog = false;
                    ExportDataHolder.LiveLinkUpdater.MaterialUpdateList.Add(standardMaterial);
                    // The id is removed from the create list when it is there, or else from the
                    // update list only if it is present there.
                    if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementCreate(node.MaterialId))
                    {
                        ExportDataHolder.LiveLinkUpdater.ElementIdCreateList.Remove(node.MaterialId);
                    }
                    else if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementUpdate(node.MaterialId))
                    {
                        ExportDataHolder.LiveLinkUpdater.ElementIdUpdateList.Remove(node.MaterialId);
                    }

                    Logger.ForceSuppressLog = suppressLogState;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks data key by key along path and returns the object reached, or null as soon as data
        /// is null or a key is missing. An empty path returns data itself; for example, path
        /// ["a","b"] on {"a":{"b":{…}}} returns the inner object.
        /// </summary>
        public JsonObject GetNestedMaterialDataObject(JsonObject data, List<string> path, string loggerString = "[GetNestedMaterialDataObject] Return at '{0}' check")
        {
            JsonObject o = data;
            foreach (var prop in path)
            {
                if (o == null || !o.ContainsKey(prop))
                {
                    return null;
                }
                o = o[prop].AsObject;
            }
            return o;
        }

        /// <summary>
        /// Follows the appearance tree from decal-1 through the decal's diffuse input to the bitmap
        /// property and builds a texture whose file name and texture name are both that property's
        /// string value. When bitmaps went through the AssetFinder, that value is its results
        /// joined with "|". Returns null when any step of the path or the "Value" key is missing.
        /// </summary>
        public FileStream.Texture GetDecalTexture(JsonObject data)
        {
            List<string> path = new List<string>() {"Appearance","decal-1", "ConnectedValues", "DecalAppearance", "Value", "decApp_diffuse", "ConnectedValues", "UnifiedBitmapSchema", "Value", "unifiedbitmap_Bitmap" };
            JsonObject missingInformation = GetNestedMaterialDataObject(data, path, string.Format("[GetDecalTexture] Return at {0} check", 0));
            if (missingInformation == null) { return null; }

            if (!missingInformation.ContainsKey("Value")) { return null; }
            string bitmapName = missingInformation["Value"].AsStringValue;
            return new FileStream.Texture() { CutOutColorInputName = "", IsOriginal = true, TextureFileName = bitmapName, TextureName = bitmapName, Type = FileStream.Texture.TextureType.Normal };
        }

        /// <summary>
        /// Returns true only when the appearance has a decal-1 → ConnectedValues → DecalAppearance
        /// entry and a "decalelementId" holding a valid id. In that case it maps the decal element
        /// id to this material in ExportDataHolder, and a later material naming the same decal
        /// element replaces the mapping.
        /// </summary>
        public bool AddDecalElementId(ElementId materialId, JsonObject data)
        { 
            if (data == null || !data.ContainsKey("Appearance")) { return false; }

            JsonObject materialAppearanceJson = data["Appearance"].AsObject;
            List<string> path = new List<string>() { "decal-1", "ConnectedValues", "DecalAppearance" };
            JsonObject missingInformation = GetNestedMaterialDataObject(materialAppearanceJson, path, string.Format("[AddDecalElementId][MaterialId:{0}]", materialId) + " Return at {0} check");
            if (missingInformation == null) { return false; }

            if (materialAppearanceJson == null || !materialAppearanceJson.ContainsKey("decalelementId")) { return false; }

            JsonObject decalElementIdDictionary = materialAppearanceJson["decalelementId"].AsObject;
            if (decalElementIdDictionary == null || !decalElementIdDictionary.ContainsKey("Value")) { return false; }

            // Integer asset values were stored as floats by GetValue and are read back here as an
            // integer id.
            ElementId decalElementId = new Autodesk.Revit.DB.ElementId(decalElementIdDictionary["Value"].AsIntValue);
            if (decalElementId == Autodesk.Revit.DB.ElementId.InvalidElementId) { return false; }

            ExportDataHolder._ElementIdToDecalMaterialId[decalElementId] = materialId;

            return true;
        }

        /// <summary>
        /// Builds {"Value": own value, "ConnectedValues": {name: child}} for a property and
        /// recurses into connected properties. Each part is left out when it is empty, and a
        /// property with neither yields a null JSON value. For example, a float 0.5 with one
        /// connected bitmap schema becomes {"Value": 0.5, "ConnectedValues":
        /// {"UnifiedBitmapSchema": {…}}}.
        /// </summary>
        private JsonNode ToExportingJsonNode(AssetProperty prop, AssetFinder textureFinder = null)
        {
            var jsonNode = ToJsonNode(prop, textureFinder);
            var connectedNodes = new JsonObject();
            foreach (AssetProperty pp in prop.GetAllConnectedProperties())
            {
                connectedNodes[pp.Name] = ToExportingJsonNode(pp, textureFinder);
            }

            if (jsonNode == null && connectedNodes.Count == 0)
            {
                return new JsonValue((string)null);
            }

            var node = new JsonObject();
            if (jsonNode != null)
            {
                node["Value"] = jsonNode;
            }
            if (connectedNodes.Count > 0)
            {
                node["ConnectedValues"] = connectedNodes;
            }

            return node;
        }

        /// <summary>
        /// Tries each converter in turn and returns the first that accepts the property; if none
        /// does, the result is null and only connected values can give the property content.
        /// </summary>
        private JsonNode ToJsonNode(AssetProperty prop, AssetFinder textureFinder = null)
        {
            return GetValue(prop, out var o, textureFinder) ? o :
                   GetFloatArray(prop, out o) ? o :
                   GetProperties(prop, out o, textureFinder) ? o :
                   GetList(prop, out o, textureFinder) ? o :
                   GetDoubleArray2D(prop, out o) ? o :
                   GetDoubleArray3D(prop, out o) ? o :
                   GetDoubleArray4D(prop, out o) ? o :
                   GetDouble44(prop, out o) ? o :
                   GetAsset(prop, out o, textureFinder) ? o :
                   GetReference(prop, out o, textureFinder) ? o :
                   (JsonNode)null;
        }

        /// <summary>
        /// Starts from a null JSON value and lets whichever type check matches fill it. Numeric
        /// types become floats, so an integer 3 is stored as 3.0. A distance is converted from its
        /// display unit into Revit internal units, and a time becomes its UTC long date string.
        /// Returns true only when a value was set.
        /// </summary>
        private static bool GetValue(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
        {
            value = new JsonValue((string)null);
            if (prop is AssetPropertyInteger) { value.AsValue.SetValue((float)((AssetPropertyInteger)prop).Value); }
            if (prop is AssetPropertyInt64) { value.AsValue.SetValue((float)((AssetPropertyInt64)prop).Value); }
            if (prop is AssetPropertyUInt64) { value.AsValue.SetValue((float)((AssetPropertyUInt64)prop).Value); }
            if (prop is AssetPropertyFloat) { value.AsValue.SetValue(((AssetPropertyFloat)prop).Value); }
            if (prop is AssetPropertyDouble) { value.AsValue.SetValue((float)((AssetPropertyDouble)prop).Value); }
            if (prop is AssetPropertyBoolean) { value.AsValue.SetValue(((AssetPropertyBoolean)prop).Value); }
            if (prop is AssetPropertyEnum) { value.AsValue.SetValue((float)((AssetPropertyEnum)prop).Value); }
            if (prop is AssetPropertyDistance) { value.AsValue.SetValue((float)UnitUtils.ConvertToInternalUnits(((AssetPropertyDistance)prop).Value, ((AssetPropertyDistance)prop).DisplayUnitType)); }
            if (prop is AssetPropertyTime) { value.AsValue.SetValue(((AssetPropertyTime)prop).Value.ToUniversalTime().ToLongDateString()); }
            if (prop is AssetPropertyString)
            {
                // Bitmap paths are registered with the texture finder, and the names it returns
                // are stored joined with "|" instead of the raw path.
                if (prop.Name == "unifiedbitmap_Bitmap" && textureFinder != null)
                {
                    value.AsValue.SetValue(string.Join("|", textureFinder.AddAssets(((AssetPropertyString)prop).Value)));
                }
                else
                {
                    value.AsValue.SetValue(((AssetPropertyString)prop).Value);
                }
            }
            if (!value.AsValue.IsNull) { return true; }
            value = null; return false;
        }

        /// <summary>
        /// Copies each float of the array into a JSON array in order.
        /// </summary>
        private static bool GetFloatArray(AssetProperty prop, out JsonNode value)
        {
            if (!(prop is AssetPropertyFloatArray))
            {
                value = null; return false;
            }

            value = new JsonArray();
            foreach (var v in ((AssetPropertyFloatArray)prop).GetValue())
            {
                value.AsArray.Add(new JsonValue(v));
            }

            return true;
        }

        /// <summary>
        /// Each child property becomes a key named after it, converted through ToExportingJsonNode;
        /// children sharing a name leave only the last one.
        /// </summary>
        private bool GetProperties(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
        {
            if (!(prop is AssetProperties properties))
            {
                value = null;
                return false;
            }

            value = new JsonObject();
            for (var i = 0; i < properties.Size; i++)
            {
                var p = properties[i];

                value[p.Name] = ToExportingJsonNode(p, textureFinder);
            }

            return true;
        }

        /// <summary>
        /// List items are keyed by their names like properties, so two items with the same name
        /// keep only the later one.
        /// </summary>
        private bool GetList(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
        {
            if (!(prop is AssetPropertyList))
            {
                value = null;
                return false;
            }

            value = new JsonObject();
            for (var i = 0; i < ((AssetPropertyList)prop).GetValue().Count; i++)
            {
                var p = ((AssetPropertyList)prop).GetValue()[i];

                value[p.Name] = ToExportingJsonNode(p, textureFinder);
            }

            return true;
        }

        /// <summary>
        /// The vector components are flattened into a JSON array of floats in index order; the 3D
        /// and 4D variants below do the same.
        /// </summary>
        private static bool GetDoubleArray2D(AssetProperty prop, out JsonNode value)
        {
            if (!(prop is AssetPropertyDoubleArray2d))
            {
                value = null;
                return false;
            }

            value = new JsonArray();
            var items = ((AssetPropertyDoubleArray2d)prop).Value;
            for (var i = 0; i < items.Size; i++)
            {
                value.AsArray.Add(new JsonValue((float)items[i]));
            }
            return true;
        }

        private static bool GetDoubleArray3D(AssetProperty prop, out JsonNode value)
        {
            if (!(prop is AssetPropertyDoubleArray3d))
            {
                value = null;
                return false;
            }

            value = new JsonArray();
            var items = ((AssetPropertyDoubleArray3d)prop).Value;
            for (var i = 0; i < items.Size; i++)
            {
                value.AsArray.Add(new JsonValue((float)items[i]));
            }
            return true;
        }

        private static bool GetDoubleArray4D(AssetProperty prop, out JsonNode value)
        {
            if (!(prop is AssetPropertyDoubleArray4d))
            {
                value = null;
                return false;
            }

            value = new JsonArray();
            var items = ((AssetPropertyDoubleArray4d)prop).Value;
            for (var i = 0; i < items.Size; i++)
            {
                value.AsArray.Add(new JsonValue((float)items[i]));
            }
            return true;
        }

        /// <summary>
        /// The matrix entries are flattened into one float array in index order.
        /// </summary>
        private static bool GetDouble44(AssetProperty prop, out JsonNode value)
        {
            if (!(prop is AssetPropertyDoubleMatrix44))
            {
                value = null;
                return false;
            }

            value = new JsonArray();
            var items = ((AssetPropertyDoubleMatrix44)prop).Value;
            for (var i = 0; i < items.Size; i++)
            {
                value.AsArray.Add(new JsonValue((float)items[i]));
            }
            return true;
        }

        /// <summary>
        /// Converts each property of a nested asset under its own name, recursing through
        /// ToExportingJsonNode.
        /// </summary>
        private bool GetAsset(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
        {
            if (!(prop is Asset))
            {
                value = null;
                return false;
            }

            value = new JsonObject();
            for (var i = 0; i < ((Asset)prop).Size; i++)
            {
                var p = ((Asset)prop)[i];

                value[p.Name] = ToExportingJsonNode(p, textureFinder);
            }
            return true;
        }

        /// <summary>
        /// The value is built from the connected properties, and ToExportingJsonNode also lists
        /// those same properties under "ConnectedValues", so a reference's targets appear in both
        /// places.
        /// </summary>
        private bool GetReference(AssetProperty prop, out JsonNode value, AssetFinder textureFinder)
        {
            if (!(prop is AssetPropertyReference))
            {
                value = null;
                return false;
            }

            value = new JsonObject();
            foreach (var a in prop.GetAllConnectedProperties())
            {
                value[a.Name] = ToExportingJsonNode(a, textureFinder);
            }
            return true;
        }
    }
}
