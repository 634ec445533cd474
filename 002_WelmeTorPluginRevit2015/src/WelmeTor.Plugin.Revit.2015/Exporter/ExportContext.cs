/*
 * Implements Revit's IExportContext, whose callbacks arrive in traversal order: Start, then nested
 * element, instance, link, face, material, polymesh and RPC callbacks, then Finish. Geometry is
 * gathered into triangle meshes and mesh instances. Family symbol geometry is routed through
 * SymbolConverter so a symbol can be recorded once and placed by transform. Results go into the
 * static ExportDataHolder, which is shared across runs and also holds the live-link create, update
 * and delete lists. Three stacks (elements, local transforms, accumulated transforms) mirror the
 * traversal nesting and must be pushed and popped in matching pairs. Finish adds projects, meta,
 * levels, grids, filters and viewports, then writes everything out.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using WelmeTor.BIM;
using static WelmeTor.BIM.RPC;
using WelmeTor.FileStream;
using System;
using System.Collections.Generic;
using System.IO;
using WelmeTor.Plugin.Revit.Extension;
using WelmeTor.Plugin.Revit.Utility;
using Element = Autodesk.Revit.DB.Element;
using Material = Autodesk.Revit.DB.Material;
using Transform = Autodesk.Revit.DB.Transform;
using static WelmeTor.Plugin.Revit.Utility.ConvertUtility;
using static WelmeTor.Plugin.Revit.Utility.DocumentUtility;
using Autodesk.Revit.Exceptions;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace WelmeTor.Plugin.Revit.Exporter
{
    /// <summary>
    /// Per-run traversal state lives in this instance, but most output goes into the static
    /// ExportDataHolder, so it outlives the instance and carries over between runs.
    /// </summary>
    class ExportContext : IExportContext
    {
        /// <summary>
        /// Supplies the primary document, linked documents, the exported 3D view, the progress form
        /// and the command data used throughout the callbacks.
        /// </summary>
        public readonly ExportSettings ExportSettings;
        private readonly MaterialFinder _materialFinder = new MaterialFinder();
        private readonly PropertyFinder _propertyFinder = new PropertyFinder();
        /// <summary>
        /// Both section filters stay null when the view has no active section box. Only the inside
        /// filter is consulted, in OnElementBegin.
        /// </summary>
        private readonly BoundingBoxIsInsideFilter _insideSectionFilter;
        private readonly BoundingBoxIntersectsFilter _intersectSectionFilter;
        private readonly LayerFinder _layerFinder = new LayerFinder();
        private readonly SymbolConverter _symbolConverter;
        private readonly FilterFinder _filterFinder = new FilterFinder();
        private readonly ViewportFinder _viewportFinder = new ViewportFinder();

        /// <summary>
        /// OnElementBegin pushes an entry and OnElementEnd pops it, so the top is the element whose
        /// geometry is arriving. Start seeds a null sentinel, which callers check for before using
        /// the top.
        /// </summary>
        private readonly Stack<ElementExportInfo> _elementStack = new Stack<ElementExportInfo>();
        
        /// <summary>
        /// Accumulated transform from the top of the traversal, including every instance transform.
        /// Used for RPC placement and passed to MeshConverter.
        /// </summary>
        private readonly Stack<Transform> _realTransformStack = new Stack<Transform>();
        /// <summary>
        /// Transform relative to the symbol definition currently being recorded. It restarts at
        /// identity when a new definition begins, so symbol geometry is kept in the symbol's own
        /// space.
        /// </summary>
        private readonly Stack<Transform> _transformStack = new Stack<Transform>();

        /// <summary>
        /// Product of the local-stack top and the current instance transform. OnInstanceEnd
        /// reassigns it to the value popped from _transformStack, which is the placement used for
        /// CreateSymbolInstance.
        /// </summary>
        private Transform _multipliedTransform = Transform.Identity;
        /// <summary>
        /// Written as SourceVersion on every Project record built in WriteProjectDataToResources.
        /// </summary>
        public const string REVIT_CURRENT_VERSION = "2015";
        public ExportContext(ExportSettings exportSettings)
        {
            // Invariant culture makes the double.ToString calls used for Meta values write a dot
            // as the decimal separator, whatever the user's locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                ExportSettings = exportSettings;
                _symbolConverter = new SymbolConverter(ExportSettings, _layerFinder);

                // The section box outline is built once here and reused for every element.
                if (ExportSettings.View3D.IsSectionBoxActive)
                {
                    var outline = ExportSettings.View3D.GetSectionBox().CreateOutlineFromSectionBox();
                    _insideSectionFilter = new BoundingBoxIsInsideFilter(outline);
                    _intersectSectionFilter = new BoundingBoxIntersectsFilter(outline);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Divides the value from Utils.GetDirectorySize by 1000 and truncates it through the int
        /// cast. For example, 2,499,999 gives 2499.
        /// </summary>
        public float SizeOnDiskMB() { return (int)(Utils.GetDirectorySize(ExportDataHolder.ExportDirectory) / 1000.0); }

        /// <summary>
        /// Called once before traversal. Returning true lets the export run.
        /// </summary>
        public bool Start()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            if (ExportSettings.ExternalCommandData != null)
            {
                // The handler is detached again in Finish, so repeated exports do not stack
                // duplicate subscriptions.
                ExportSettings.ExternalCommandData.Application.Application.ProgressChanged += ExportSettings.ExportingForm.Application_ProgressChanged;
            }

            // Each stack gets a base entry so that Peek in later callbacks never meets an empty
            // stack. The element stack's base is null.
            _realTransformStack.Push(Transform.Identity);
            _transformStack.Push(Transform.Identity);
            _elementStack.Push(null);

            // The export directory is chosen only once while ExportDataHolder keeps it. Live link
            // reuses the fixed "live_link" folder, and other exports get a fresh GUID-named
            // folder.
            if (ExportDataHolder.ExportDirectory == null)
            {
                ExportDataHolder.ExportDirectory = new DirectoryInfo(Path.Combine(ExportSettings.ExportLibraryDirectory.FullName, ExportDataHolder.IsLiveLink ? "live_link" : Guid.NewGuid().ToString()));

                try
                {
                    ExportDataHolder.InitializeResources();
                }
                catch (Exception)
                {
                } 
            }

            // The default project GUID is derived from the primary document's file name without
            // extension.
            var projectGuid = Utils.GetProjectHashedGuid(Path.GetFileNameWithoutExtension(ExportSettings.Document.PathName));

            // Each linked document is mapped to its worksharing central GUID when that is
            // non-empty. Otherwise, or if reading it throws, the file-name-derived GUID is used.
            if (ExportSettings.LinkedDocuments.Count > 0)
            {
                foreach (var linkedDocument in ExportSettings.LinkedDocuments)
                {
                    try
                    {
                        if(linkedDocument.WorksharingCentralGUID!=System.Guid.Empty)
                        {
                            ExportDataHolder.DocumentToDocumentGuid[linkedDocument] = linkedDocument.WorksharingCentralGUID;
                        }
                        else
                        {
                            ExportDataHolder.DocumentToDocumentGuid[linkedDocument] = Utils.GetProjectHashedGuid(Path.GetFileNameWithoutExtension(linkedDocument.PathName));
                        }
                    }
                    catch 
                    {
                        ExportDataHolder.DocumentToDocumentGuid[linkedDocument] = Utils.GetProjectHashedGuid(Path.GetFileNameWithoutExtension(linkedDocument.PathName));
                    }
                }

                // The primary document's central GUID replaces the file-name GUID only when linked
                // documents are present and the central GUID is non-empty.
                try
                {
                    if (ExportSettings.Document.WorksharingCentralGUID!=System.Guid.Empty)
                    {
                        projectGuid = ExportSettings.Document.WorksharingCentralGUID;
                    }
                }
                catch
                {
                }
            }

            ExportDataHolder.ProjectGuid = projectGuid;
            // Finish, WriteProjectDataToResources and AddViewports all look up this primary entry.
            ExportDataHolder.DocumentToDocumentGuid[ExportSettings.Document] = projectGuid;

            // Materials queued in the holder before this run are converted now with logging forced
            // on. The queue is then cleared so the next run does not convert them again, and the
            // previous log state is restored.
            if(ExportDataHolder._MaterialsToBeExported.Count > 0)
            {
                var lastState = Logger.ForceSuppressLog;
                Logger.ForceSuppressLog = false;

                // Raises the log nesting while the queued materials are converted; it is lowered
                // again after the loop.
                ++currentIndentation;
                foreach (var material in ExportDataHolder._MaterialsToBeExported)
                {
                    try
                    {
                        _materialFinder.AddMaterialFromRevitMaterial(ExportSettings.Document, ExportSettings.LinkedDocuments, material);
                    }
                    catch (Exception)
                    {
                    }
                }
                --currentIndentation;
                ExportDataHolder._MaterialsToBeExported.Clear();
                
                Logger.ForceSuppressLog = lastState;
            }

            // Ensures a relation list exists for the exported view's id so later lookups by that
            // key find an entry.
            if(!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(ExportSettings.View3D.Id))
            {
                ExportDataHolder._ElementRelationIdToElementId[ExportSettings.View3D.Id] = new List<ElementId>();
            }

            return true;
        }

        /// <summary>
        /// If the form was aborted, all gathered data is cleared and the pipe disposed, and nothing
        /// is written.
        /// </summary>
        public void Finish()
        {
            if (ExportSettings.ExternalCommandData != null)
            {
                ExportSettings.ExternalCommandData.Application.Application.ProgressChanged -= ExportSettings.ExportingForm.Application_ProgressChanged;
            }

            if (IsCanceled())
            {
                ExportDataHolder.ClearAllData();
                ExportDataHolder.Pipe.Dispose();

                return;
            }

            var projectGuid = ExportDataHolder.DocumentToDocumentGuid[ExportSettings.Document];
            
            // These three steps share one try, so a throw in one skips the rest. The writing block
            // below still runs.
            try
            {
                TryToAddFailedInstances();
                _filterFinder.AddAllFilters(ExportSettings);
                AddViewports();
            }
            catch (Exception)
            {
            }

            // Project records go first, then meta, levels and grids, then materials are copied and
            // the holder writes its data. The pipe stays open in live-link mode so it persists
            // across runs.
            try
            {
                WriteProjectDataToResources();
                AddMetaAndLevelsForAllProjects();

                _materialFinder.CopyMaterials();
                ExportDataHolder.WriteDataToResources();

                if (!ExportDataHolder.IsLiveLink)
                {
                    ExportDataHolder.Pipe.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one Project record per entry in DocumentToDocumentGuid, which covers the primary
        /// and linked documents. Each record uses the primary GUID as its first argument, its own
        /// document GUID as Id, and its file name as name.
        /// </summary>
        private void WriteProjectDataToResources()
        {
            var projectsToBeWritten = new List<BimData>();

            try
            {
                var primaryProjectGuid = ExportDataHolder.DocumentToDocumentGuid[ExportSettings.Document];
                foreach (var kvp in ExportDataHolder.DocumentToDocumentGuid)
                {
                    var fileName = Path.GetFileNameWithoutExtension(kvp.Key.PathName);
                    var bimData = new WelmeTor.BIM.Project(primaryProjectGuid, fileName) { Id = kvp.Value, ProjectName = fileName, Source = SourceType.Revit, SourceVersion = REVIT_CURRENT_VERSION };
                    projectsToBeWritten.Add(bimData);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // Sends whatever records were collected in one AddOrUpdate call, even if building
                // the list stopped partway.
                ExportDataHolder.Pipe.AddOrUpdate(projectsToBeWritten);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds one viewport per 3D view of the primary document, each tagged with the primary
        /// project GUID.
        /// </summary>
        public void AddViewports()
        {
            var primaryProjectGuid = ExportDataHolder.DocumentToDocumentGuid[ExportSettings.Document];

            foreach (var view3D in ExportSettings.Document.GetView3Ds())
            {
                _viewportFinder.AddViewport(view3D.Id, view3D.ViewName, view3D.GetOrientation(), _layerFinder, primaryProjectGuid);
            }
        }

        /// <summary>
        /// Processes the primary document first, then each linked document in list order.
        /// </summary>
        public void AddMetaAndLevelsForAllProjects()
        {
            AddMetaAndLevels(ExportSettings.Document);
            foreach (var linkedDocument in ExportSettings.LinkedDocuments)
            {
                AddMetaAndLevels(linkedDocument);
            }
        }

        /// <summary>
        /// Does nothing when the holder disallows processing of its view id. Records are collected
        /// as record-to-source-element pairs, added to the holder, and during a live-link update
        /// their ids are queued according to which list the view id is in.
        /// </summary>
        public void AddMetaAndLevels(Document document)
        {
            if (!ExportDataHolder.AllowProcessingForElementId(ExportDataHolder.View.Id))
            {
                return;
            }

            var projectGuid = ExportDataHolder.DocumentToDocumentGuid[document];
            var bimData = new Dictionary<BimData, ElementId>();

            var siteLocation = document.ActiveProjectLocation.SiteLocation;
            // Project position is read at the internal origin (XYZ.Zero).
            var projectPosition = document.ActiveProjectLocation.get_ProjectPosition(XYZ.Zero);

            // The shared-coordinate values are converted from Revit's internal feet to meters by
            // multiplying by 0.3048.
            if (document.ActiveProjectLocation != null)
            {
                bool projectLocationIsAllowed = ExportDataHolder.AllowProcessingForElementId(document.ActiveProjectLocation.Id);
                bool siteLocationIsAllowed = ExportDataHolder.AllowProcessingForElementId(siteLocation.Id);
                if(siteLocation != null && siteLocationIsAllowed)
                {
                    // Meta ids combine the source element id with the value name, such as "<id>
                    // Altitude", so each location yields distinct records. Latitude and longitude
                    // are passed through without conversion. For example, an elevation of 100 ft
                    // becomes 30.48.
                    bimData.Add(new Meta(projectGuid, $"{siteLocation.Id} Altitude", "Altitude", (siteLocation.Elevation * 0.3048).ToString()), siteLocation.Id);
                    bimData.Add(new Meta(projectGuid, $"{siteLocation.Id} Latitude", "Latitude", (siteLocation.Latitude).ToString()), siteLocation.Id);
                    bimData.Add(new Meta(projectGuid, $"{siteLocation.Id} Longitude", "Longitude", (siteLocation.Longitude).ToString()), siteLocation.Id);
                }
                if (projectPosition != null && projectLocationIsAllowed)
                {
                    // Offsets and elevation are converted to meters, and the angle is passed
                    // through unchanged. For example, a NorthSouth of 50 ft becomes 15.24.
                    bimData.Add(new Meta(projectGuid, $"{document.ActiveProjectLocation.Id} NSOffset", "NSOffset", (projectPosition.NorthSouth * 0.3048).ToString()), document.ActiveProjectLocation.Id);
                    bimData.Add(new Meta(projectGuid, $"{document.ActiveProjectLocation.Id} EWOffset", "EWOffset", (projectPosition.EastWest * 0.3048).ToString()), document.ActiveProjectLocation.Id);
                    bimData.Add(new Meta(projectGuid, $"{document.ActiveProjectLocation.Id} Elevation", "Elevation", (projectPosition.Elevation * 0.3048).ToString()), document.ActiveProjectLocation.Id);
                    bimData.Add(new Meta(projectGuid, $"{document.ActiveProjectLocation.Id} ProjectNorth", "ProjectNorth", (projectPosition.Angle).ToString()), document.ActiveProjectLocation.Id);

                }
            }

            // Only level instances are taken, not types. Both elevations are converted to meters,
            // so 10 ft becomes 3.048.
            var levels = new FilteredElementCollector(document).WhereElementIsNotElementType().OfClass(typeof(Autodesk.Revit.DB.Level)).ToElements();
            foreach(var levelObject in levels)
            {
                if(levelObject == null){ continue; }
                if(!ExportDataHolder.AllowProcessingForElementId(levelObject.Id)) { continue; }

                if(levelObject is Autodesk.Revit.DB.Level level)
                {
                    var meshLevel = new WelmeTor.BIM.Level(projectGuid, level.Id.ToString())
                    {
                        Name = level.Name,
                        Elevation = (float)(level.Elevation * 0.3048),
                        ProjectElevation = (float)(level.ProjectElevation * 0.3048)
                    };
                    bimData.Add(meshLevel, levelObject.Id);
                }
            }

            // Each grid becomes a line between the two end points of its curve, converted to
            // meters by ToMeterVector3.
            var grids = new FilteredElementCollector(document).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Grids).ToElements();
            foreach (var gridObject in grids)
            {
                if (gridObject == null) { continue; }
                if (!ExportDataHolder.AllowProcessingForElementId(gridObject.Id)) { continue; }

                if (gridObject is Grid grid)
                {
                    var gridCurve = grid.Curve;
                    var gridName = grid.Name;
                    var meshGrid = new WelmeTor.BIM.GridLine(projectGuid, grid.Id.ToString()) { Name = gridName, PointA = gridCurve.GetEndPoint(0).ToMeterVector3(), PointB = gridCurve.GetEndPoint(1).ToMeterVector3()};
                    bimData.Add(meshGrid, gridObject.Id);
                }
            }

            // Each record is added with its source element id so the holder can relate the record
            // to that element.
            foreach (var kvp in bimData)
            {
                ExportDataHolder.AddBimData(kvp.Key, kvp.Value);
            }

            // During a live-link update the new record ids go to the create list or the update
            // list, depending on which list holds the view id.
            if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
            {
                var lastState = Logger.ForceSuppressLog;
                Logger.ForceSuppressLog = false;

                var elementId = ExportDataHolder.View.Id;

                if (ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataCreate(elementId))
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataCreateList.AddRange(bimData.Select(b => b.Key.Id));
                }
                else if (ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataUpdate(elementId))
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.AddRange(bimData.Select(b => b.Key.Id));
                }
                else
                {
                    var count = bimData.Count;
                }

                Logger.ForceSuppressLog = lastState;
            }
        }


        /// <summary>
        /// Forwards to Logger.CurrentIndentation, so log nesting follows traversal depth.
        /// OnElementBegin resets it to 1 for each element.
        /// </summary>
        private int currentIndentation { get => Logger.CurrentIndentation; set => Logger.CurrentIndentation = value; }

        public static void DebugTransform(Transform transform, int indentation = 0) {
        }

        /// <summary>
        /// Pushes the element info before any early return, so the stack holds an entry for this
        /// element whatever action is returned, matching the Pop in OnElementEnd.
        /// </summary>
        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            currentIndentation = 1;
            var elementExportInfo = new ElementExportInfo(elementId);
            _elementStack.Push(elementExportInfo);
            var element = ExportSettings.Document.FindElement(ExportSettings.LinkedDocuments, elementId);           
            if(!ExportDataHolder.AllowProcessingForElementId(elementId))
            {
                return RenderNodeAction.Skip;
            }

            // An element not fully inside the section box is marked DisallowInstancing. Its family
            // instances are then not recorded as shared symbol definitions, and their geometry
            // stays with the element.
            if (_insideSectionFilter != null && element != null)
            {
                if (!_insideSectionFilter.PassesFilter(element))
                {
                    elementExportInfo.DisallowInstancing = true;
                }
            }

            var isHidden = element != null && element.IsElementHidden(ExportSettings.View3D);

            // Elements that cannot be found in the primary or linked documents, or that are hidden
            // in the exported view, are skipped.
            if (element == null || isHidden)
            {
                return RenderNodeAction.Skip;
            }

            var documentGuid = ExportDataHolder.ElementIdToDocumentGuid[elementId];
            elementExportInfo.Category = element.Category;
            elementExportInfo.UniqueId = element.UniqueId;
            //Init GLTFData
            if (!ExportDataHolder._ElementIdToElementDataMap.TryGetValue(elementId, out var glTFData))
            {
                // The element record is created once per element id with Visibility true, and
                // reused when the map already has one.
                glTFData = new WelmeTor.BIM.Element(ExportDataHolder.ElementIdToDocumentGuid[elementId], elementId.ToString()) { Visibility = true };
                ExportDataHolder._ElementIdToElementDataMap[elementId] = glTFData;
            }

            // The element is linked to its family type, its property set, and a level GUID derived
            // from the document GUID and the element's LevelId.
            var typeElement = ExportSettings.Document.FindElement(ExportSettings.LinkedDocuments, element.GetTypeId());
            Guid typeId;
            _propertyFinder.AddFamily(typeElement, element.GetTypeId(), out typeId);
            Guid id;
            _propertyFinder.AddProperty(element, elementId, out id);
            glTFData.AddId(BimDataType.Family, typeId);
            glTFData.AddId(BimDataType.Property, id);
            glTFData.AddId(BimDataType.Level, Utils.GetBimDataHashedGuid(BimDataType.Level, documentGuid, element.LevelId.ToString()));

            // During a live-link update the element record goes to the create or update list and
            // its pending element-id entry is removed. Its id is always removed from the delete
            // list, since the element still exists.
            if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
            {
                var lastState = Logger.ForceSuppressLog;
                Logger.ForceSuppressLog = false;

                var createInBimDataCreate = ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataCreate(elementId);
                var createInElementCreate = ExportDataHolder.LiveLinkUpdater.IsElementIdInElementCreate(elementId);
                var createInBimDataUpdate = ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataUpdate(elementId);
                var createInElementUpdate = ExportDataHolder.LiveLinkUpdater.IsElementIdInElementUpdate(elementId);

                if (createInBimDataCreate || createInElementCreate)
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataCreateList.Add(glTFData.Id);
                    ExportDataHolder.LiveLinkUpdater.ElementIdBimDataCreateList.Remove(elementId);
                }
                else if (createInBimDataUpdate || createInElementUpdate)
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.Add(glTFData.Id);
                    ExportDataHolder.LiveLinkUpdater.ElementIdBimDataUpdateList.Remove(elementId);
                }
                ExportDataHolder.LiveLinkUpdater.BimDataDeleteList.Remove(glTFData.Id);

                Logger.ForceSuppressLog = lastState;

                // Elements needing only property processing stop here, so their geometry is not
                // traversed.
                if(ExportDataHolder.DoesElementIdOnlyRequirePropertyProcessing(elementId))
                {
                    return RenderNodeAction.Skip;
                }
            }

            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// AddDecal runs before the Pop because it reads the element stack's top, which must still
        /// be this element.
        /// </summary>
        public void OnElementEnd(ElementId elementId)
        {
            try
            {
                AddDecal();
            }
            catch (Exception)
            {
            }
            var elementExportInfo = _elementStack.Pop();

            var didAddInstances = false;
            var documentGuid = ExportDataHolder.ElementIdToDocumentGuid[elementExportInfo.ElementId];

            var meshes = elementExportInfo.TriangleMeshes;

            // Mesh j is paired with MaterialIds[j], so the two lists must stay the same length.
            // Meshes with no indices or vertices are dropped.
            for (var j = 0; j < meshes.Count; ++j)
            {
                var mesh = meshes[j];

                if (mesh.NIndices == 0 || mesh.NVertices == 0)
                {
                    continue;
                }

                // When a mesh id is already registered to this same element, a new id is derived
                // from the element's current mesh count. For example, with 3 meshes stored the new
                // id is hashed with "3", so the stored mesh is not overwritten.
                if (ExportDataHolder._MeshIdToMeshMap.ContainsKey(mesh.Id) && ExportDataHolder._MeshIdToElementIdMap[mesh.Id].IntegerValue == elementId.IntegerValue) {
                    var newMeshId = Utils.GetMeshHashedGuid(documentGuid, elementId.ToString(), (ExportDataHolder._ElementIdToMeshIdMap[elementId].Count).ToString());
                    mesh.Id = newMeshId;
                }

                // An unmapped invalid material falls back to the holder's current material when
                // the element has exactly one material entry and a current one is set, otherwise
                // to the default material. A mesh whose material is still unmapped adds no
                // instance.
                var materialId = elementExportInfo.MaterialIds[j];
                var foundMaterialId = ExportDataHolder._MaterialGuidMap.TryGetValue(materialId, out var materialGuid);
                if(!foundMaterialId && materialId == ElementId.InvalidElementId)
                {
                    if (elementExportInfo.MaterialIds.Count == 1 && ExportDataHolder.CurrentMaterialId != ElementId.InvalidElementId)
                    {
                        materialId = ExportDataHolder.CurrentMaterialId;
                        foundMaterialId = ExportDataHolder._MaterialGuidMap.TryGetValue(materialId, out materialGuid);
                    }
                    else
                    {
                        materialId = ExportDataHolder.DefaultMaterialId;
                        foundMaterialId = ExportDataHolder._MaterialGuidMap.TryGetValue(materialId, out materialGuid);
                    }
                }

                if (foundMaterialId)
                {
                    if (!ExportDataHolder._ElementIdToInstanceGuidMap.ContainsKey(elementId))
                    {
                        ExportDataHolder._ElementIdToInstanceGuidMap.Add(elementId, new List<Guid>());
                    }

                    ExportSettings.ExportingForm.AddInstance();
                    ExportSettings.ExportingForm.AddMesh();

                    // Instance ids come from the document GUID, the element id and the element's
                    // existing instance count, so the first instance uses "0", the second "1", and
                    // so on.
                    var instanceId = Utils.GetMeshInstanceHashedGuid(documentGuid, elementExportInfo.ElementId.ToString(), ExportDataHolder._ElementIdToInstanceGuidMap[elementId].Count.ToString());
                    var elementGuid = Utils.GetElementHashedGuid(documentGuid, elementExportInfo.ElementId.ToString());

                    // Element-level instances carry the identity transform.
                    var meshInstance = new TriangleMeshInstance
                    {
                        Id = instanceId,
                        MeshId = mesh.Id,
                        MaterialId = materialGuid,
                        Transform = WelmeTor.FileStream.Transform.identity,
                        ElementId = elementGuid
                    };

                    // Registers the element's category layer.
                    _layerFinder.AddLayer(documentGuid, elementId, elementExportInfo.Category);

                    // The maps are filled in both directions, instance to mesh and element to
                    // meshes, so later stages can look up from either side.
                    ExportDataHolder._ElementIdToInstanceGuidMap[elementId].Add(meshInstance.Id);
                    ExportDataHolder._InstanceGuidToMeshGuidMap[meshInstance.Id] = meshInstance.MeshId;

                    ExportDataHolder._InstanceGuidToInstanceMap[meshInstance.Id] = meshInstance;

                    if (!ExportDataHolder._ElementIdToMeshIdMap.ContainsKey(elementId))
                    {
                        ExportDataHolder._ElementIdToMeshIdMap.Add(elementId, new List<Guid>());
                    }
                    ExportDataHolder._ElementIdToMeshIdMap[elementId].Add(mesh.Id);

                    ExportDataHolder._MeshIdToElementIdMap[mesh.Id] = elementId;
                    ExportDataHolder._MeshIdToMeshMap[mesh.Id] = mesh;

                    // In a live-link update each new instance is queued as created or updated,
                    // depending on the element's list, and removed from the delete list.
                    if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
                    {
                        var lastState = Logger.ForceSuppressLog;
                        Logger.ForceSuppressLog = false;

                        if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementCreate(elementId))
                        {
                            ExportDataHolder.LiveLinkUpdater.MeshInstanceCreateList.Add(meshInstance.Id);
                            ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.Remove(meshInstance.Id);
                        }
                        else if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementUpdate(elementId))
                        {
                            ExportDataHolder.LiveLinkUpdater.MeshInstanceUpdateList.Add(meshInstance.Id);
                            ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.Remove(meshInstance.Id);
                        }

                        Logger.ForceSuppressLog = lastState;
                    }

                    didAddInstances = true;
                }
            }

            // When this element produced no direct instances, SymbolConverter's pending instance
            // temps are added; otherwise they are cleared.
            if (didAddInstances)
            {
                _symbolConverter.ClearMeshInstanceTemps(true);
            }
            else
            {
                _symbolConverter.AddMeshInstanceTempsToWelmeTor();

            }

            --currentIndentation;
        }

        /// <summary>
        /// Pushes the symbol id and extends the accumulated transform. Then one of three things
        /// happens: a disallowed element keeps the full transform; a symbol that is already defined
        /// with a mesh pushes its placement for OnInstanceEnd; or a new symbol definition starts
        /// and pushes identity so its geometry is recorded in local space.
        /// </summary>
        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            var elementExportInfo = _elementStack.Peek();
            var elementId = node.GetSymbolId();
            _symbolConverter._symbolIdStack.Push(elementId);

            ++currentIndentation;
            _realTransformStack.Push(_realTransformStack.Peek().Multiply(node.GetTransform()));
            _multipliedTransform = _transformStack.Peek().Multiply(node.GetTransform());
            if(elementExportInfo.DisallowInstancing)
            {
                _transformStack.Push(_multipliedTransform);
                return RenderNodeAction.Proceed;
            }

            // Records the symbol-to-elements and element-to-symbol relations, which later stages
            // look up from either side.
            if(!ExportDataHolder._SymbolIdToElementIds.ContainsKey(elementId))
            {
                ExportDataHolder._SymbolIdToElementIds.Add(elementId, new List<ElementId>());
            }

            ExportDataHolder._SymbolIdToElementIds[elementId].Add(elementExportInfo.ElementId);
            ExportDataHolder._ElementIdToSymbolIdMap[elementExportInfo.ElementId] = elementId;

            // A symbol that is already defined and has a mesh is not recorded again. Its material
            // use is tracked instead, and the placement is pushed for OnInstanceEnd to use.
            if (_symbolConverter.IsSymbolDefined(elementId) && _symbolConverter.IsSymbolMeshDefined(elementId))
            {
                _symbolConverter._SymbolIdToInstanceDefinedState[elementId] = true;
                _symbolConverter.StartInstanceMaterialTracking(elementId);
                _symbolConverter.CheckWhetherInstanceIsNested();
                _transformStack.Push(_multipliedTransform);
                return RenderNodeAction.Proceed;
            }

            // Starts recording a new symbol definition at the current multiplied transform, and
            // pushes identity so its geometry lands in the symbol's own space.
            _symbolConverter.BeginSymbolDefinition(elementId, _multipliedTransform);
            DebugTransform(_multipliedTransform, currentIndentation + 1);

            _transformStack.Push(Transform.Identity);
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Undoes OnInstanceBegin in reverse order. After the pop, _multipliedTransform holds the
        /// value pushed at begin: the placement for an already-defined symbol, or identity for a
        /// new definition.
        /// </summary>
        public void OnInstanceEnd(InstanceNode node)
        {
            var elementExportInfo = _elementStack.Peek();

            var elementId = node.GetSymbolId();
            _symbolConverter._symbolIdStack.Pop();
            --currentIndentation;
            _multipliedTransform = _transformStack.Pop();

            // For an already-defined symbol, an instance is created at the placement transform and
            // material tracking ends. The accumulated transform is popped on this path as well as
            // on the one below.
            if (_symbolConverter.IgnoreNextEndSymbolDefinition(elementId))
            {
                _symbolConverter._SymbolIdToInstanceDefinedState[elementId] = false;
                _symbolConverter.CreateSymbolInstance(elementId, _multipliedTransform, elementExportInfo.ElementId, elementExportInfo.UniqueId, elementExportInfo.Category);
                _symbolConverter.CheckWhetherInstanceIsNested();
                _symbolConverter.EndInstanceMaterialTracking(elementId);
                _realTransformStack.Pop();
                return;
            }

            _realTransformStack.Pop();
            // Disallowed elements built no symbol definition, so there is nothing to finish.
            if(elementExportInfo.DisallowInstancing)
            {
                return;
            }
            try
            {
                // Without a mesh being created only material tracking ends; otherwise the
                // definition is completed for this element.
                if (_symbolConverter.GetMeshForSymbolDefinitionBeingCreated() == null)
                {
                    _symbolConverter.EndInstanceMaterialTracking(elementId);
                }
                else
                {
                    try
                    {
                        _symbolConverter.EndSymbolDefinition(elementExportInfo);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Retries instances SymbolConverter could not place during traversal. It is called from
        /// Finish after all elements are done.
        /// </summary>
        public void TryToAddFailedInstances()
        {
            var failedInstanceIds = _symbolConverter.TryAddingAllFailedInstances();
            foreach (var falseInstanceId in failedInstanceIds)
            {
            }
        }

        /// <summary>
        /// Nothing is converted while SymbolConverter asks for geometry to be skipped. Otherwise
        /// the polymesh is added to the current mesh with both the local and the accumulated
        /// transform.
        /// </summary>
        public void OnPolymesh(PolymeshTopology node)
        {
            if (_symbolConverter.SkipGeometryRendering) { return; }

            try
            {
                var mesh = GetCurrentMesh();
                try
                {                    
                    MeshConverter.ConvertPolymesh(mesh, node, _transformStack.Peek(), _realTransformStack.Peek());
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// A symbol definition's mesh takes priority over the element's mesh. The result is null
        /// when no definition is open and the top is the null sentinel.
        /// </summary>
        private TriangleMesh GetCurrentMesh()
        {
            var geometryBeingProcessed = _symbolConverter.GetMeshForSymbolDefinitionBeingCreated();
            if (geometryBeingProcessed == null)
            {
                var elementStackEntry = _elementStack.Peek();
                if(elementStackEntry == null){ return null; }
                geometryBeingProcessed = elementStackEntry.TriangleMesh;
            }
            return geometryBeingProcessed;
        }

        /// <summary>
        /// The export counts as canceled only when a form exists and its DialogResult is Abort.
        /// </summary>
        public bool IsCanceled()
        {
            return ExportSettings.ExportingForm != null && ExportSettings.ExportingForm.DialogResult == System.Windows.Forms.DialogResult.Abort;
        }

        /// <summary>
        /// Sets a fixed level of detail for tessellation of the view.
        /// </summary>
        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            node.LevelOfDetail = 8;
            return RenderNodeAction.Proceed;
        }

        public void OnViewEnd(ElementId elementId)
        {
        }

        /// <summary>
        /// Both stacks push the link transform multiplied onto the local-stack top. OnLinkEnd pops
        /// both.
        /// </summary>
        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            _realTransformStack.Push(_transformStack.Peek().Multiply(node.GetTransform()));
            _transformStack.Push(_transformStack.Peek().Multiply(node.GetTransform()));
            return RenderNodeAction.Proceed;
        }

        public void OnLinkEnd(LinkNode node)
        {
            _realTransformStack.Pop();
            _transformStack.Pop();
        }
        public RenderNodeAction OnFaceBegin(FaceNode node) => RenderNodeAction.Proceed;
        /// <summary>
        /// Resets the two-sided flag after each face, so it does not carry over to the next face.
        /// </summary>
        public void OnFaceEnd(FaceNode node) {
            ExportDataHolder.TwoSidedFace = false;
        }
        public void OnLight(LightNode node) { }
        public void OnDaylightPortal(DaylightPortalNode node) { }
        /// <summary>
        /// While SymbolConverter is checking symbol materials, the material is also recorded as a
        /// symbol material index.
        /// </summary>
        public void OnMaterial(MaterialNode node)
        {            
            if (_symbolConverter.CheckForSymbolMaterial)
            {
                _symbolConverter.AddMaterialIndex(node.MaterialId);
            }
            _materialFinder.AddMaterial(ExportSettings, node);
        }

        /// <summary>
        /// Adds a decal quad only for elements with a queued decal material, using that material as
        /// current while it works. The quad corners are the origins of Line geometry in the view,
        /// moved by the local transform and converted to meters.
        /// </summary>
        public void AddDecal( )
        {
            var elementExportInfo = _elementStack.Peek();
            if(elementExportInfo == null || elementExportInfo.ElementId == ElementId.InvalidElementId) { return; }

            if (!ExportDataHolder._ElementIdToDecalMaterialId.ContainsKey(elementExportInfo.ElementId))
            {
                return;
            }

            var materialId = ExportDataHolder._ElementIdToDecalMaterialId[elementExportInfo.ElementId];

            var previousMaterial = ExportDataHolder.CurrentMaterialId;
            ExportDataHolder.CurrentMaterialId = materialId;

            var mesh = GetCurrentMesh();

            var element = ExportSettings.Document.FindElement(ExportSettings.LinkedDocuments, elementExportInfo.ElementId);

            var geometryList = element.get_Geometry(new Options { ComputeReferences = true, IncludeNonVisibleObjects = false, View = ExportSettings.View3D });

            var transform = _transformStack.Peek();

            var vertices = new List<WelmeTor.FileStream.Vector3>();
            var normals = new List<WelmeTor.FileStream.Vector3>();
            foreach (var geometry in geometryList)
            {
                if (geometry is Line line)
                {
                    vertices.Add(transform.OfPoint(line.Origin).ToMeterVector3());
                    normals.Add(WelmeTor.FileStream.Vector3.zero);
                }
            }

            // Anything other than exactly four corners adds no quad.
            if(vertices.Count != 4) { return; }

            // The UVs map the four corners in order to (0,1), (1,1), (1,0) and (0,0).
            var uv = new List<WelmeTor.FileStream.Vector2>
                                {
                                    new WelmeTor.FileStream.Vector2(0, 1),
                                    new WelmeTor.FileStream.Vector2(1, 1),
                                    new WelmeTor.FileStream.Vector2(1, 0),
                                    new WelmeTor.FileStream.Vector2(0, 0)
                                };

            var previousCount = mesh.Vertices.Count;
            mesh.Vertices.AddRange(vertices);
            mesh.Normals.AddRange(normals);
            mesh.UV.AddRange(uv);
            // Two triangles share corners 0 and 2. For example, with 10 existing vertices the
            // indices are 10,11,12 and 10,12,13.
            mesh.Indices.AddRange(new List<int> { previousCount + 0, previousCount + 1, previousCount + 2, previousCount + 0, previousCount + 2, previousCount + 3 });

            // The queued decal is removed so it is added only once, and the previous current
            // material is restored.
            ExportDataHolder._ElementIdToDecalMaterialId.Remove(elementExportInfo.ElementId);
            ExportDataHolder.CurrentMaterialId = previousMaterial;
        }
        /// <summary>
        /// Turns an RPC asset into an RPC record whose type comes from the asset's category string.
        /// </summary>
        public void OnRPC(RPCNode node)
        {
            var elementId = _elementStack.Peek();
            if(elementId == null) { return; }
            var elementIdInt = _elementStack.Peek().ElementId;
            if (!ExportDataHolder.AllowProcessingForElementId(elementIdInt))
            {
                return;
            }
            var assetData = node.GetAsset();

            var category = (((AssetProperties)assetData)["category"] as AssetPropertyString)?.Value;
            if(category == null){ return; }

            var rpcType = RPCTypes.None;

            // The tests run in order and later matches win. For example, a category containing
            // both "Plants" and "Auto" becomes Vehicle.
            if (category.Contains("Trees")) { rpcType = RPCTypes.Tree; }
            if (category.Contains("Shrubs") || category.Contains("Plants")) { rpcType = RPCTypes.Shrub; }
            if (category.Contains("Auto")) { rpcType = RPCTypes.Vehicle; }
            if (category.Contains("People")) { rpcType = RPCTypes.People; }

            if(rpcType == RPCTypes.None) {  return; }

            // The rotation is the angle, on the plane normal to BasisZ, from BasisX to BasisX
            // transformed again, converted to degrees. For example, π/2 gives 90.
            var transformValue = _realTransformStack.Peek().Multiply(node.GetTransform());
            var realDirection = transformValue.OfVector(transformValue.BasisX);
            var realAngle = transformValue.BasisX.AngleOnPlaneTo(realDirection, transformValue.BasisZ);
            realAngle *= 180/Math.PI;

            double heightInMeters = 0;

            // Height is taken from the first distance property named "Height" and converted from
            // feet to meters. It stays 0 when no such property exists.
            for (var ii = 0; ii < assetData.Size; ii++)
            {
                if (assetData[ii].Name == "Height" && assetData[ii] is AssetPropertyDistance assetDataHeight)
                {
                    heightInMeters = (float)assetDataHeight.Value * 0.3048f;
                    break;
                }
            }

            // The id combines the element id and the RPC type, so an element yields one record per
            // type. The position is the combined transform's origin in meters.
            var rpc = new WelmeTor.BIM.RPC(ExportDataHolder.ElementIdToDocumentGuid[elementIdInt], $"{elementIdInt} {rpcType}", rpcType)
            {
                Position = Transform.Identity.OfVector(transformValue.Origin).ToMeterVector3(),
                Scale =(float) heightInMeters,
                Rotation = (float) realAngle
            };
            ExportDataHolder.AddBimData(rpc, elementIdInt);

            ExportSettings.ExportingForm.AddInstance();
            // In a live-link update the RPC id is queued as created or updated, based on the
            // element's lists.
            if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
            {
                var lastState = Logger.ForceSuppressLog;
                Logger.ForceSuppressLog = false;

                if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementCreate(elementIdInt) || ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataCreate(elementIdInt))
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataCreateList.Add(rpc.Id);
                }
                else if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementUpdate(elementIdInt) || ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataUpdate(elementIdInt))
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.Add(rpc.Id);
                }

                Logger.ForceSuppressLog = lastState;
            }
        }
    }
}
