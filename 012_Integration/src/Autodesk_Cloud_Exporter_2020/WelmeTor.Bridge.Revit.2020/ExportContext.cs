/*
 * Walks the render nodes of one Revit 3D view, including linked documents, and writes the result
 * into a WelmeTor container. Revit calls Start first, then the node callbacks in nesting order,
 * then Finish. During the walk, geometry is gathered into per-element meshes, or into shared
 * symbol meshes through the SymbolConverter. Parallel stacks track the current document, element
 * and transforms. Finish then writes viewports, layers, materials, properties, filters, geometry,
 * levels, grid lines and location metadata in a single transaction. The finder objects collect
 * data during the walk and copy it out only in Finish.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;

using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format.Util;
using WelmeTor.Integration.Revit.Extension;
using WelmeTor.Integration.Revit.Utility;

using Material = WelmeTor.Format.Resources.Material;
using Mesh = WelmeTor.Format.Resources.Geometry.Mesh;
using Face = WelmeTor.Format.Resources.Geometry.Face;
using Level = Autodesk.Revit.DB.Level;
using Document = Autodesk.Revit.DB.Document;
using Transform = Autodesk.Revit.DB.Transform;

namespace WelmeTor.Integration.Revit.Exporter
{
    class ExportContext : IExportContext
    {
        public const string REVIT_CURRENT_VERSION = "2020";
        /// <summary>
        /// Static and shared by every instance. Start sets it to the main document's identifier,
        /// and the element callbacks use it as the fallback project id and as part of mesh hashes.
        /// </summary>
        public static Guid ProjectGuid = Guid.Empty;
        /// <summary>
        /// Static indentation level passed to the logging calls; it affects only log output.
        /// </summary>
        public static int currentIndentation = 0;
        public readonly ExportSettings ExportSettings;
        // Workflow Managers.
        private readonly Dictionary<ElementId, bool> _ignoreNextEndSymbolDefinitionSectionDict =
            new Dictionary<ElementId, bool>();
        private readonly ViewportFinder _viewportFinder = new ViewportFinder();
        private readonly LayerFinder _layerFinder = new LayerFinder();
        private readonly MaterialFinder _materialFinder = new MaterialFinder();
        private readonly PropertyFinder _propertyFinder = new PropertyFinder();
        private readonly FilterFinder _filterFinder = new FilterFinder();
        /// <summary>
        /// Tracks symbol definitions and instances so that repeated family geometry is stored once
        /// and placed by transform; it shares _layerFinder with this class.
        /// </summary>
        private readonly SymbolConverter _symbolConverter;
        // Object orientation.
        private readonly Stack<Document> _documentStack = new Stack<Document>();
        /// <summary>
        /// Holds one entry per open element; Start pushes a null base entry so the stack is never
        /// empty during the walk.
        /// </summary>
        private readonly Stack<ElementExportInfo> _elementStack = new Stack<ElementExportInfo>();
        /// <summary>
        /// Accumulated world transform of the current node. Every begin callback that pushes here
        /// has a matching pop in its end callback.
        /// </summary>
        private readonly Stack<Transform> _realTransformStack = new Stack<Transform>();
        /// <summary>
        /// Transform applied to polymesh points. It is reset to identity when a new symbol
        /// definition starts, so that definition's geometry is stored in the symbol's own space
        /// rather than in world space.
        /// </summary>
        private readonly Stack<Transform> _transformStack = new Stack<Transform>();
        /// <summary>
        /// Maps an element id to the index of its mesh in ExportSettings.ExportFile.Meshes, so
        /// failed symbol instances can later find and clear the mesh they fell back to.
        /// </summary>
        public Dictionary<ElementId, int> _elementIdToMeshMap = new Dictionary<ElementId, int>();
        /// <summary>
        /// Last instance transform, computed in OnInstanceBegin and replaced in OnInstanceEnd by
        /// the value popped from _transformStack.
        /// </summary>
        private Transform _multipliedTransform = Transform.Identity;
        //
        private WelmeTor.Format.WelmeTor _welmetor;

        // Filter to check if Element is inside the Section Box
        private readonly BoundingBoxIsInsideFilter _insideSectionFilter;

        /// <summary>
        /// Sets up the section-box filters before Revit starts the walk. The main document is
        /// pushed as the base of the document stack, so element lookups work before any link is
        /// entered.
        /// </summary>
        public ExportContext(ExportSettings exportSettings)
        {
            // Forces invariant number formatting, so values formatted as text use '.' as the
            // decimal separator whatever the user's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            ExportSettings = exportSettings;
            _symbolConverter = new SymbolConverter(ExportSettings, _layerFinder);
            _documentStack.Push(ExportSettings.Document);

            // Only create filter if Section Box is Active
            if (ExportSettings.View3D.IsSectionBoxActive)
            {
                // Built only when the exported view has an active section box; when it is null,
                // OnElementBegin never disables instancing.
                _insideSectionFilter = new BoundingBoxIsInsideFilter(CreateOutlineFromSectionBox(ExportSettings.View3D.GetSectionBox()));
            }
            
            
            // Create filters for views with Section Boxes
            foreach (View3D v in ExportSettings.Document.GetView3Ds())
            {
                // Every 3D view in the document gets a filter built from its section box, whether
                // or not that box is active.
                _viewportFinder.AddSectionFilter(v, new BoundingBoxIsInsideFilter(CreateOutlineFromSectionBox(v.GetSectionBox())));
            }
        }

        /// <summary>
        /// Revit's section box is axis-aligned only in its own coordinates. All eight corners are
        /// therefore transformed into model space, and the Outline grows to the axis-aligned box
        /// that encloses them. For a box rotated 45° about Z, the resulting outline is wider than
        /// the box itself.
        /// </summary>
        private static Outline CreateOutlineFromSectionBox(BoundingBoxXYZ sectionBox)
        {
            XYZ sectionMin = sectionBox.Min;
            XYZ sectionMax = sectionBox.Max;
            Transform sectionTransform = sectionBox.Transform;
            // Starts as a degenerate outline at the transformed minimum corner; each AddPoint
            // below extends it. Together with the maximum these calls cover all eight corners.
            var newOutline = new Outline(sectionTransform.OfPoint(sectionMin),
                sectionTransform.OfPoint(sectionMin));
            newOutline.AddPoint(sectionTransform.OfPoint(sectionMax));
            // Creating Bounding Box from 2 Min and Max, transformed points. Because Revit doesn't have built in methods to check if BB is inside or not.
            newOutline.AddPoint(sectionTransform.OfPoint(new XYZ(sectionMax.X, sectionMin.Y, sectionMin.Z)));
            newOutline.AddPoint(sectionTransform.OfPoint(new XYZ(sectionMax.X, sectionMin.Y, sectionMax.Z)));
            newOutline.AddPoint(sectionTransform.OfPoint(new XYZ(sectionMax.X, sectionMax.Y, sectionMin.Z)));
            newOutline.AddPoint(sectionTransform.OfPoint(new XYZ(sectionMin.X, sectionMin.Y, sectionMax.Z)));
            newOutline.AddPoint(sectionTransform.OfPoint(new XYZ(sectionMin.X, sectionMax.Y, sectionMin.Z)));
            newOutline.AddPoint(sectionTransform.OfPoint(new XYZ(sectionMin.X, sectionMax.Y, sectionMax.Z)));
            return newOutline;
        }

        /// <summary>
        /// Returns 0 until Start has created the container.
        /// </summary>
        public float SizeOnDiskMB()
        {
            return _welmetor == null ? 0f : _welmetor.SizeOnDiskMB(false);
        }

        #region Start Finish

        /// <summary>
        /// Creates the WelmeTor container and the manifests before any node arrives. A false result
        /// ends the export.
        /// </summary>
        public bool Start()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            ExportSettings.ExternalCommandData.Application.Application.ProgressChanged +=
                ExportSettings.ExportingForm.Application_ProgressChanged;

            // Base entries for the three stacks, so the Peek calls in the callbacks always find a
            // value.
            _realTransformStack.Push(Transform.Identity);
            _transformStack.Push(Transform.Identity);
            _elementStack.Push(null);

            // Does not need an existing base directory.
            var cacheFullPath = new DirectoryInfo(Path.Combine(ExportSettings.ExportLibraryDirectory.FullName,
                Sha1Short.Encode(Guid.NewGuid().ToString())));

            LogWriter(0, new[] {"[Start] Directory: " + cacheFullPath.FullName});

            LogWriter(0, new[] {"[Start] New Revit file"});
            // The container name joins the document file name and view name, e.g. "Tower [3D
            // Main]". Its cache folder is a new subfolder of the library directory, named by a
            // short hash of a fresh GUID, so each run gets its own folder.
            var report = WelmeTor.Format.WelmeTor.NewRevit(REVIT_CURRENT_VERSION,
                string.Format("{0} [{1}]", Path.GetFileNameWithoutExtension(ExportSettings.Document.PathName), ExportSettings.View3D.Name), cacheFullPath, out _welmetor);
            // A non-null report means the container could not be created.
            if (report != null)
            {
                TaskDialog.Show("Error", "Cannot start WelmeTor right now. Please re-install WelmeTor and try again.");
                return false;
            }

            // Must run before the walk, because OnMaterial resolves textures through these
            // libraries.
            _materialFinder.AddTextureLibrariesFromRevitIni();
            _filterFinder.AddAllFilters(ExportSettings);


            Guid currentGuid = Guid.Empty;
            // Manifests are only written when linked documents exist; the main manifest is added
            // first, followed by one per link.
            if (ExportSettings.LinkedDocuments.Count > 0)
            {
                // The main document's identifier is taken from its manifest GUID.
                currentGuid = new Guid(_welmetor.Manifest.GUID);

                _welmetor.AddManifest(_welmetor.Manifest);
                
                foreach (Document document in ExportSettings.LinkedDocuments)
                {
                    // A linked document is identified by its worksharing central GUID when it has
                    // a non-empty one.
                    try
                    {
                        if (document.WorksharingCentralGUID != Guid.Empty)
                        {
                            DocumentUtility.DocumentToDocumentGuid[document] = document.WorksharingCentralGUID;
                        }


                    }
                    catch
                    {
                        // If reading the central GUID throws, the link gets a random identifier,
                        // so its ids differ on every export.
                        DocumentUtility.DocumentToDocumentGuid[document] = Guid.NewGuid();
                    }

                    // Each link's manifest copies source, creation time and version from the main
                    // manifest, so only its name and GUID differ.
                    Format.Manifest manifest = new Format.Manifest(Path.GetFileNameWithoutExtension(document.PathName))
                    {
                        Source = _welmetor.Manifest.Source,
                        CreatedTime = _welmetor.Manifest.CreatedTime,
                        Version = _welmetor.Manifest.Version,
                        GUID = DocumentUtility.DocumentToDocumentGuid[document].ToString(),
                    };
                    _welmetor.AddManifest(manifest);
                    // Lets OnElementBegin look up a manifest by the project GUID of an element.
                    DocumentUtility.DocumentGuidToManifest[DocumentUtility.DocumentToDocumentGuid[document]] = manifest;
                }
            }

            // Registered last so the main document resolves like a link in DocumentUtility's
            // lookup tables.
            ProjectGuid = currentGuid;
            DocumentUtility.DocumentToDocumentGuid[ExportSettings.Document] = currentGuid;
            DocumentUtility.DocumentGuidToManifest[currentGuid] = _welmetor.Manifest;
            
            
            
            
            return true;
        }

        public static bool LogWriter(string text, int indentation = 0)
        {
            return false;
        }


        public static bool LogWriter(int indentation, params string[] arguments)
        {
            return false;
        }

        /// <summary>
        /// Either throws away the container on cancel, or writes all collected data and closes it.
        /// The progress handler is removed first, so no progress events reach the form after this
        /// point.
        /// </summary>
        public void Finish()
        {
            LogWriter(0, new[] {"[Finish] Start"});
            ExportSettings.ExternalCommandData.Application.Application.ProgressChanged -=
                ExportSettings.ExportingForm.Application_ProgressChanged;
            // On cancel the partial container is destroyed. Errors while destroying are ignored,
            // so cancelling never throws out of Finish.
            if (IsCanceled())
            {
                LogWriter(0, new[] {"[Finish] Cancelled"});
                try
                {
                    _welmetor.Destroy();
                }
                catch
                {
                }

                return;
            }

            // Set in Start; every level, grid line and viewport is tagged with this project id.
            var currentProjectGuid = DocumentUtility.DocumentToDocumentGuid[this.ExportSettings.Document];

            var viewports = ExportSettings.Document.GetView3Ds();
            // Viewports are built here rather than in the constructor, because they need the
            // layers filled during the walk.
            foreach (var view in viewports)
            {
                _viewportFinder.AddViewport(view, _layerFinder, currentProjectGuid);
            }

            LogWriter(1, new[] {"[Finish] TryToAddFailedInstances"});
            // Must run before AddGeometry, so the meshes it empties are written empty.
            TryToAddFailedInstances();


            LogWriter(0, new[] {"[Finish] Number of meshes: " + ExportSettings.ExportFile.Meshes.Count});
            foreach (var mesh in ExportSettings.ExportFile.Meshes)
            {
                LogWriter(1,
                    new[]
                    {
                        "[Finish] Mesh [" + ExportSettings.ExportFile.Meshes.IndexOf(mesh) + "]: " +
                        mesh.Instances.Count + " instances"
                    });
            }

            LogWriter(0, new[] {"[Finish][Transaction] Start"});
            // Everything added between BeginTransaction and Commit is written as one unit.
            _welmetor.BeginTransaction();

            // Transaction: Set view group information
            LogWriter(0, new[] {"[Finish][Transaction] Viewports"});
            _viewportFinder.CopyViewports(_welmetor);

            LogWriter(0, new[] {"[Finish][Transaction] Layers"});
            _layerFinder.CopyLayers(_welmetor);

            LogWriter(0, new[] {"[Finish][Transaction] Materials"});
            _materialFinder.CopyMaterials(_welmetor);

            LogWriter(0, new[] {"[Finish][Transaction] Properties"});
            _propertyFinder.CopyProperties(_welmetor);

            LogWriter(0, new[] {"[Finish][Transaction] Filters"});
            _filterFinder.CopyFilters(_welmetor);

            // Transaction: Add mesh data
            LogWriter(0, new[] {"[Finish][Transaction] Geometry"});
            // Writes every mesh collected during the walk, including emptied ones; their indices
            // stay stable because they are cleared, not removed.
            _welmetor.AddGeometry(ExportSettings.ExportFile);


            // Write Meta for Altitude
            LogWriter(0, new[] {"[Finish][Transaction] Meta"});


            // Revit's internal unit is the foot; 0.3048 converts to meters, e.g. an elevation of
            // 100 ft becomes 30.48 m. Without site information the value is 0.
            _welmetor.AddMeta("Altitude",
                ExportSettings.SiteLocationInfo != null ? ExportSettings.SiteLocationInfo.Elevation * 0.3048d : 0);


            // Export Levels

            var levels = new FilteredElementCollector(ExportSettings.Document) // document is an instance of Document
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(Level)).ToElements()
                ;
            // Each level gets the next id from ExportSettings.LevelCount, so ids continue from
            // whatever count the settings already hold.
            foreach (Element e in levels)
            {
                if (e == null)
                {
                    continue;
                }

                if (!(e is Level level))
                {
                    continue;
                }

                // Elevations are converted from feet to meters, e.g. 10 ft becomes 3.048 m.
                Format.Resources.Level item = new Format.Resources.Level()
                {
                    Id = ExportSettings.LevelCount,
                    Name = level.Name,
                    Elevation = (float) (level.Elevation * 0.3048),
                    ProjectElevation = (float) (level.ProjectElevation * 0.3048),
                    SourceId = level.Id.IntegerValue,
                    ProjectId = currentProjectGuid
                };
                _welmetor.AddLevel(item);
                ExportSettings.LevelCount++;
            }


            // Export GridLines

            var gridLines = new FilteredElementCollector(ExportSettings.Document) // document is an instance of Document
                    .WhereElementIsNotElementType()
                    .OfCategory(BuiltInCategory.OST_Grids).ToElements()
                ;
            // Grid lines are numbered from ExportSettings.LineCount in the same way as levels.
            foreach (Element e in gridLines)
            {
                if (e == null)
                {
                    continue;
                }

                if (!(e is Grid grid))
                {
                    continue;
                }

                var gridCurve = grid.Curve;
                var gridName = grid.Name;

                // Y and Z are swapped to make the vertical axis the second component. A Revit end
                // point (10, 20, 3) ft becomes (3.048, 0.9144, 6.096) m.
                Format.Resources
                    .GridLine item = new Format.Resources.GridLine()
                    {
                        Id = ExportSettings.LineCount,
                        Name = gridName,
                        End1 = new Vector3((float) (gridCurve.GetEndPoint(0).X * 0.3048),
                            (float) (gridCurve.GetEndPoint(0).Z * 0.3048),
                            (float) (gridCurve.GetEndPoint(0).Y * 0.3048)),
                        End2 = new Vector3((float) (gridCurve.GetEndPoint(1).X * 0.3048),
                            (float) (gridCurve.GetEndPoint(1).Z * 0.3048),
                            (float) (gridCurve.GetEndPoint(1).Y * 0.3048)),
                        ProjectId = currentProjectGuid
                    };
                _welmetor.AddGridLine(item);
                ExportSettings.LineCount++;
            }

            _welmetor.AddMeta("Latitude",
                ExportSettings.SiteLocationInfo != null ? ExportSettings.SiteLocationInfo.Latitude : 0);
            _welmetor.AddMeta("Longitude",
                ExportSettings.SiteLocationInfo != null ? ExportSettings.SiteLocationInfo.Longitude : 0);
            _welmetor.AddMeta("NSOffset",
                ExportSettings.ProjectPositionInfo != null
                    ? ExportSettings.ProjectPositionInfo.NorthSouth * 0.3048d
                    : 0);
            _welmetor.AddMeta("EWOffset",
                ExportSettings.ProjectPositionInfo != null
                    ? ExportSettings.ProjectPositionInfo.EastWest * 0.3048d
                    : 0);
            _welmetor.AddMeta("Elevation",
                ExportSettings.ProjectPositionInfo != null
                    ? ExportSettings.ProjectPositionInfo.Elevation * 0.3048d
                    : 0);
            // Project north is a quarter turn plus the project position angle. With an angle of
            // 0.1 rad it is about 1.6708 rad, and true north below is -0.1.
            _welmetor.AddMeta("ProjectNorth",
                ExportSettings.ProjectPositionInfo != null
                    ? (Math.PI / 2.0) + ExportSettings.ProjectPositionInfo.Angle
                    : 0);
            _welmetor.AddMeta("TrueNorth",
                ExportSettings.ProjectPositionInfo != null ? -1 * ExportSettings.ProjectPositionInfo.Angle : 0);

            LogWriter(0, new[] {"[Finish][Transaction] Meta commit"});
            // Nothing added since BeginTransaction is stored before this commit; Close then
            // releases the container.
            _welmetor.Commit();
            LogWriter(0, new[] {"[Finish][Transaction] Meta close"});
            _welmetor.Close();

            // Reads the running counts that AddMesh and AddInstance raised on the form during the
            // walk.
            ExportSettings.ExportingForm.GetCount(out var totalMesh, out var totalMeshInstance);
            LogWriter(0, new[]
            {
                string.Format("[Finish] WelmeTor export complete [MeshCount:{0}/MeshInstanceCount:{1}]", totalMesh,
                    totalMeshInstance)
            });
        }

        /// <summary>
        /// With no form the export cannot be cancelled.
        /// </summary>
        public bool IsCanceled()
        {
            return ExportSettings.ExportingForm != null && ExportSettings.ExportingForm.DialogResult == DialogResult.Abort;
        }

        #endregion

        #region Revit Export Context Implementation

        // 3D View
        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            // Sets the tessellation detail Revit uses for the polymeshes of this view.
            node.LevelOfDetail = 8;
            return RenderNodeAction.Proceed;
        }

        public void OnViewEnd(ElementId elementId)
        {
        }

        // Part of so that the context knows that elements will need to be converted.
        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            // Both stacks get the current transform times the link's transform, so geometry inside
            // the link is placed where the link sits in the host model.
            _realTransformStack.Push(_transformStack.Peek().Multiply(node.GetTransform()));
            _transformStack.Push(_transformStack.Peek().Multiply(node.GetTransform()));
            // Later element lookups search the linked document until OnLinkEnd pops it.
            _documentStack.Push(node.GetDocument());
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Pops the three stacks that OnLinkBegin pushed, restoring the host document's context.
        /// </summary>
        public void OnLinkEnd(LinkNode node)
        {
            _realTransformStack.Pop();
            _transformStack.Pop();
            _documentStack.Pop();
        }

        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnFaceEnd(FaceNode node)
        {
        }

        /// <summary>
        /// Turns a Revit RPC (rich photorealistic content) entourage into a prefab record instead
        /// of geometry. The type comes from the asset's category text, the height from its "Height"
        /// property, and the placement from the world transform.
        /// </summary>
        public void OnRPC(RPCNode node)
        {
            var nodeAsset = node.GetAsset();
            var category = (nodeAsset.FindByName("category") as AssetPropertyString)?.Value;

            if (category == null)
            {
                return;
            }

            Prefab.PrefabTypes type = 0;

            // The checks run in order, so a later match wins. A category containing both "Trees"
            // and "People" becomes People.
            if (category.Contains("Trees")) type = Prefab.PrefabTypes.Tree;
            if (category.Contains("Shrubs") || category.Contains("Plants")) type = Prefab.PrefabTypes.Shrub;
            if (category.Contains("Auto")) type = Prefab.PrefabTypes.Vehicle;
            if (category.Contains("People")) type = Prefab.PrefabTypes.People;

            // A category that matches none of the words leaves type 0, and the RPC is dropped.
            if (type == 0)
            {
                return;
            }

            double height = 0;
            // Only the first "Height" property that is a distance is used; if none is found the
            // height stays 0.
            for (var k = 0; k < nodeAsset.Size; k++)
            {
                if (nodeAsset.Get(k).Name != "Height" ||
                    !(nodeAsset.Get(k) is AssetPropertyDistance distance)) continue;
                height = distance.Value * 0.3048;
                break;
            }

            var transform = _realTransformStack.Peek().Multiply(node.GetTransform());

            // The angle from BasisX to BasisX mapped by the transform, measured around BasisZ,
            // converted from radians to degrees; e.g. π/2 becomes 90.
            var rotationVector = transform.OfVector(transform.BasisX);
            var rotation = transform.BasisX.AngleOnPlaneTo(rotationVector, transform.BasisZ);
            rotation *= (180 / Math.PI);

            // Transform.Identity.OfVector returns the origin unchanged, so the position is the
            // world origin of the RPC.
            var prefabItem = new Prefab
            {
                PrefabType = type,
                Height = (float) height,
                Rotation = (float) rotation,
                Position = ConvertUtility.ToMeterVector3(Transform.Identity.OfVector(transform.Origin))
            };

            ExportSettings.ExportFile.Prefabs.Add(prefabItem);
            ExportSettings.ExportingForm.AddInstance();
        }

        /// <summary>
        /// Pushes one ElementExportInfo for every element, including skipped ones, so OnElementEnd
        /// can pop without checking. It returns Skip for hidden and annotation elements. Elements
        /// outside the active section box are marked so their instances are baked into the
        /// element's own mesh.
        /// </summary>
        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            var element = DocumentUtility.FindElement(_documentStack.Peek(), null, elementId);
            if (element == null)
            {
                // An element missing from the current document still gets a placeholder, tagged
                // with the main project GUID.
                _elementStack.Push(new ElementExportInfo(ProjectGuid, elementId));
                return RenderNodeAction.Skip;
            }
                
            LogWriter(1, new[] {"Element's local Id [", element.Id.ToString(), "]"});
            
            // Read through the indexer, so the element's id must already be in DocumentUtility's
            // table.
            var elementProjectGuid = DocumentUtility.ElementIdToDocumentGuid[element.Id];
            var currentElementInfo = new ElementExportInfo(elementProjectGuid, elementId);
            _elementStack.Push(currentElementInfo);

            LogWriter(1, new[]
                {"Element's project [Guid:", elementProjectGuid.ToString(), "/Name:",DocumentUtility.DocumentGuidToManifest[elementProjectGuid].FileName  ,"]"});
            
            try
            {
                // Hidden elements and annotation categories produce no geometry; Skip stops Revit
                // from sending their nodes.
                if (element == null || DocumentUtility.IsElementHidden(element, ExportSettings.View3D) ||
                    element.Category.CategoryType == CategoryType.Annotation)
                {
                    LogWriter(2,
                        new[]
                        {
                            string.Format("[OnElementBegin] Skipping [ElementId:{0}/IsNull:{1}/IsHidden:{2}]", elementId,
                                element == null, DocumentUtility.IsElementHidden(element, ExportSettings.View3D))
                        });
                        currentIndentation++;
                    return RenderNodeAction.Skip;
                }

                // An element partly cut by the section box must not reuse a shared symbol mesh,
                // because its visible geometry differs from other instances.
                if (_insideSectionFilter != null && !_insideSectionFilter.PassesFilter(element))
                {
                    currentElementInfo.DisallowInstancing = true;
                }

                var elementTypeId = element.GetTypeId();
                Element elementType = DocumentUtility.FindElement(_documentStack.Peek(), null, elementTypeId);

                // Stores parameters of the element and its type under the element id.
                _propertyFinder.AddProperty(element, elementType, elementId, element.GetTypeId());

                // Elements with no category, or an empty category name, go to the "Default" layer.
                currentElementInfo.Mesh.Category =
                    element.Category == null || string.IsNullOrEmpty(element.Category.Name)
                        ? "Default"
                        : element.Category.Name;
                currentElementInfo.Mesh.ProjectId = elementProjectGuid;
                _viewportFinder.AddElementToVisibilityList(element);

            }
            catch (Exception ex)
            {
                // Any error during this setup is logged and the element still proceeds, with
                // whatever fields were set before the failure.
                LogWriter(currentIndentation,new []{string.Format("[OnElementBegin][Error] Unexpected error. [ElementId:{0}] {1}", elementId,ex)});
                
            }
  
            

            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Adds a decal as a textured quad to the current mesh, at most once per element. It uses
        /// the material MaterialFinder mapped to the element, and the four line origins in the
        /// element's geometry as corners.
        /// </summary>
        public void AddDecal()
        {
            var tempElementExportInfo = _elementStack.Peek();
            if (tempElementExportInfo == null || tempElementExportInfo.ElementId == ElementId.InvalidElementId)
            {
                return;
            }

            if (!_materialFinder.DecalElementIdToMaterialId.ContainsKey(tempElementExportInfo.ElementId))
            {
                return;
            }

            var decalMaterialId = _materialFinder.DecalElementIdToMaterialId[tempElementExportInfo.ElementId];
            var tempMesh = GetCurrentMesh();

            // If polymesh faces already use the decal material, the decal is treated as already
            // present.
            if (tempMesh.FacesByMaterial.ContainsKey(decalMaterialId.IntegerValue) &&
                tempMesh.FacesByMaterial[decalMaterialId.IntegerValue].Count > 0)
            {
                return;
            }

            // Geometry is fetched again for the export view, because decal corners come only from
            // the element's Line objects, not from the polymesh callbacks.
            var geom =
                DocumentUtility.FindElement(_documentStack.Peek(), null, tempElementExportInfo.ElementId)
                    .get_Geometry(new Options
                    {
                        ComputeReferences = true,
                        IncludeNonVisibleObjects = false,
                        View = this.ExportSettings.View3D
                    });
            var transform = _transformStack.Peek();
            var realTransform = _realTransformStack.Peek();

            var decalPoints = new List<Vector3>();

            // Only Line objects count; their origins are placed with the same transform used for
            // polymesh points.
            foreach (var tempObject in geom)
            {
                if (!(tempObject is Line tempLine))
                {
                    continue;
                }

                decalPoints.Add(ConvertUtility.ToMeterVector3(transform.OfPoint(tempLine.Origin)));
            }

            // Anything but exactly four corners is logged and skipped, and the map entry is kept.
            if (decalPoints.Count != 4)
            {
                LogWriter(currentIndentation,new []{string.Format("[AddDecal][ElementId:{0}/MaterialId:{1}] Points != 4. Is {2}, IsElementGeo:{3}",
                    tempElementExportInfo.ElementId,decalMaterialId, decalPoints.Count,geom.IsElementGeometry) });
                return;
            }


            // New vertices are appended, so face indices start at the current count. With 10
            // existing vertices the faces are (10,11,12) and (10,12,13).
            var vertexOffset = tempMesh.Vertices.Count;

            // Corners get UVs (0,1), (1,1), (1,0), (0,0) in the order the lines were returned; the
            // normals are zero.
            tempMesh.Vertices.Add(new Vertex
            {
                Position = decalPoints[0],
                Normal = Vector3.Zero,
                UV = new Vector2(0, 1)
            });

            tempMesh.Vertices.Add(new Vertex
            {
                Position = decalPoints[1],
                Normal = Vector3.Zero,
                UV = new Vector2(1, 1)
            });

            tempMesh.Vertices.Add(new Vertex
            {
                Position = decalPoints[2],
                Normal = Vector3.Zero,
                UV = new Vector2(1, 0)
            });

            tempMesh.Vertices.Add(new Vertex
            {
                Position = decalPoints[3],
                Normal = Vector3.Zero,
                UV = new Vector2(0, 0)
            });

            // Revit stores quads as two faces so we need to do that here too.
            var newFaces = new List<Face>
            {
                new Face(vertexOffset, vertexOffset + 1, vertexOffset + 2),
                new Face(vertexOffset, vertexOffset + 2, vertexOffset + 3)
            };


            // Replaces any empty face list stored for the decal material.
            tempMesh.FacesByMaterial[decalMaterialId.IntegerValue] = newFaces;
            LogWriter(currentIndentation,new []{string.Format("[AddDecal][ElementId:{0}/MaterialId:{1}] Succeeded", tempElementExportInfo.ElementId,decalMaterialId) });
            // Removing the entry makes later calls for this element return early.
            _materialFinder.DecalElementIdToMaterialId.Remove(tempElementExportInfo.ElementId);
        }

        /// <summary>
        /// Closes the element opened in OnElementBegin. A mesh that received faces is stored as a
        /// new mesh with one identity instance; otherwise the geometry went into symbol meshes,
        /// which are passed on to the container.
        /// </summary>
        public void OnElementEnd(ElementId elementId)
        {
            // Runs before the pop, because AddDecal reads the element at the top of the stack.
            AddDecal();

            var tempElementExportInfo = _elementStack.Pop();
            if (tempElementExportInfo.Mesh.FacesByMaterial.Count != 0)
            {
                // Meshes.Count is the index the mesh will have after the Add below, e.g. 5 when
                // five meshes exist.
                _elementIdToMeshMap[tempElementExportInfo.ElementId] = ExportSettings.ExportFile.Meshes.Count;
                // The layer records the mesh index and instance index; the index is 0 here,
                // because the identity instance is added just after.
                _layerFinder.AddLayer(tempElementExportInfo.Mesh.Category, tempElementExportInfo.Mesh.ProjectId,
                    ExportSettings.ExportFile.Meshes.Count, tempElementExportInfo.Mesh.Instances.Count);

                // The element mesh is stored in final coordinates, so its single instance uses the
                // identity transform.
                tempElementExportInfo.Mesh.Instances.Add(new MeshInstance(elementId.IntegerValue,
                    Transform.Identity.ToTransform()));
                ExportSettings.ExportingForm.AddInstance();
                // Hash of project GUID, element id and mesh index, so the same element exported
                // into a different slot gets a different id.
                tempElementExportInfo.Mesh.MeshId = Sha1Short.GetMeshHashedGuid(ProjectGuid, elementId.ToString(),
                    ExportSettings.ExportFile.Meshes.Count.ToString());
                ExportSettings.ExportFile.Meshes.Add(tempElementExportInfo.Mesh);
                ExportSettings.ExportingForm.AddMesh();

                LogWriter(string.Format("[OnElementEnd][ElementId:{0}/SymbolId:{1}] Template created with [FacesByMaterial.Count:{2}].",
                    tempElementExportInfo.ElementId, elementId,tempElementExportInfo.Mesh.FacesByMaterial.Count),currentIndentation);
                foreach (var keyValuePair in tempElementExportInfo.Mesh.FacesByMaterial)
                {
                    LogWriter(string.Format("[OnElementEnd][ElementId:{0}/ElementId:{1}/FaceMaterial:{2}/FaceCount:{3}].",
                        tempElementExportInfo.ElementId, elementId,keyValuePair.Key,keyValuePair.Value.Count),currentIndentation+1);
                    
                }
                LogWriter(currentIndentation, new[] {"[OnElementEnd] Adding mesh."});
                // Clears the symbol converter's temporary meshes, since this element's geometry
                // now lives in its own mesh.
                _symbolConverter.ClearMeshTemps(true);
            }
            else
            {
                // Without faces of its own, the element's geometry is in symbol temp meshes, which
                // are handed to the container here.
                _symbolConverter.AddMeshTempsToWelmeTor();
            }
        }

        // InstanceNode are proxy types that exist to reference the underlying geometry and maintain positional information
        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            // The symbol identifier pairs the element's project GUID with the symbol id, so equal
            // ids from different linked documents stay apart.
            var currentElementInfo = _elementStack.Peek();
            ElementId symbolId = node.GetSymbolId();
            SymbolIdentifier currentSymbolIdentifier =
                _symbolConverter.GetSymbolIdentifier(currentElementInfo.ProjectId, symbolId);
            _symbolConverter._CurrentSymbolIdentifier = currentSymbolIdentifier;
            // Each branch below pushes exactly one transform here; OnInstanceEnd pops both stacks
            // once on every path.
            _realTransformStack.Push(_realTransformStack.Peek().Multiply(node.GetTransform()));
            // Current transform times the instance transform; it becomes either the geometry
            // transform or the symbol's placement.
            _multipliedTransform = _transformStack.Peek().Multiply(node.GetTransform());
            LogWriter(currentIndentation, new[] {"Got transforms."});

            // For elements cut by the section box, geometry is transformed directly into the
            // element mesh and no symbol is used.
            if (currentElementInfo.DisallowInstancing)
            {
                LogWriter(currentIndentation, new[]
                {
                    string.Format("[OnInstanceBegin][ProjectId:{0}][SymbolId:{1}] Disallow instancing activated.",
                        currentSymbolIdentifier.ProjectId, currentSymbolIdentifier.SymbolId)
                });

                _transformStack.Push(_multipliedTransform);
                return RenderNodeAction.Proceed;
            }
            
            LogWriter(currentIndentation, new[] { string.Format("[OnInstanceBegin][ProjectId:{0}][SymbolId:{1}] DisallowInstancing is false", currentSymbolIdentifier.ProjectId, currentSymbolIdentifier.SymbolId) });

            // A symbol whose definition and mesh already exist is not converted again; this
            // instance only records a placement.
            if (_symbolConverter.IsSymbolDefined(currentSymbolIdentifier) &&
                _symbolConverter.IsSymbolMeshDefined(currentSymbolIdentifier))
            {
                LogWriter(currentIndentation, new []{ string.Format("[OnInstanceBegin][ProjectId:{0}][SymbolId:{1}] Symbol is defined. Set _SymbolIdToInstanceDefinedState to true.",currentSymbolIdentifier.ProjectId,currentSymbolIdentifier.SymbolId)});
                _symbolConverter._SymbolIdToInstanceDefinedState[currentSymbolIdentifier] = true;
                _symbolConverter._ignoreNextEndSymbolDefinition = true;
                // Tracks which materials this instance's geometry uses; it ends in OnInstanceEnd
                // on both the ignore and no-definition paths.
                _symbolConverter.StartInstanceMaterialTracking();

                if (_symbolConverter.CheckWhetherInstanceIsNested())
                {
                    LogWriter(currentIndentation+1, new []{ string.Format("[OnInstanceBegin][ProjectId:{0}][SymbolId:{1}] This instance will become a nested instance of [NestedSymbolId:{2}]",currentSymbolIdentifier.ProjectId,currentSymbolIdentifier.SymbolId,_symbolConverter.GetNestedInstanceSymbolId())});
                }

                _transformStack.Push(_multipliedTransform);
            }
            else
            {
                // First occurrence of the symbol: a new definition begins, and the instance
                // placement is kept by the converter.
                _symbolConverter.BeginSymbolDefinition(currentSymbolIdentifier, _multipliedTransform);
                _symbolConverter._SymbolIdToInstanceDefinedState[currentSymbolIdentifier] = false;
                // Identity resets the geometry transform, so the following polymeshes are stored
                // in the symbol's local space.
                _transformStack.Push(Transform.Identity);
            }

            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Closes the instance opened in OnInstanceBegin. It either records one more placement of
        /// an existing symbol, or finishes the symbol definition it started.
        /// </summary>
        public void OnInstanceEnd(InstanceNode node)
        {
            var symbolElementInfo = _elementStack.Peek();
            // Pops the value OnInstanceBegin pushed. For an existing symbol this is the instance's
            // full transform, used as its placement below.
            _multipliedTransform = _transformStack.Pop();
            ElementId symbolId = node.GetSymbolId();
            SymbolIdentifier currentSymbolIdentifier =
                _symbolConverter.GetSymbolIdentifier(symbolElementInfo.ProjectId, symbolId);
            // Cleared before the branches, so later callbacks see no current symbol.
            _symbolConverter._CurrentSymbolIdentifier = SymbolIdentifier.Empty;

            // True for the instances OnInstanceBegin found already defined; they only add an
            // instance and skip the definition end.
            if (_symbolConverter.IgnoreNextEndSymbolDefinition(currentSymbolIdentifier))
            {
                _symbolConverter._SymbolIdToInstanceDefinedState[currentSymbolIdentifier] = false;
                _symbolConverter._ignoreNextEndSymbolDefinition = false;
                LogWriter(currentIndentation, new[]
                {
                    string.Format("[OnInstanceEnd][SymbolId:{0}] IgnoreNextEndSymbolDefinition Set _SymbolIdToInstanceDefinedState to false.",symbolId)
                });
                // Records the placement under the owning element's id; if that fails,
                // TryAddingAllFailedInstances can later report it.
                _symbolConverter.CreateSymbolInstance(currentSymbolIdentifier, _multipliedTransform,
                    symbolElementInfo.ElementId);
                if (_symbolConverter.CheckWhetherInstanceIsNested())
                {
                    LogWriter(currentIndentation,new[] {string.Format("[OnInstanceEnd][SymbolId:{0}] Instance is nested.",symbolId)});
                }

                _symbolConverter.EndInstanceMaterialTracking();
                _realTransformStack.Pop();
                return;
            }
            LogWriter(currentIndentation, new[]
            {
                string.Format("[OnInstanceEnd] Popping _realTransformStack. [Count:{0}]",_realTransformStack.Count)
            });
            // The world transform is popped here for the remaining paths, keeping both stacks
            // balanced with OnInstanceBegin.
            _realTransformStack.Pop();

            // Geometry of cut elements went straight into the element mesh, so there is no symbol
            // to end.
            if (symbolElementInfo.DisallowInstancing)
            {
                LogWriter(currentIndentation,new[] {string.Format("[OnInstanceEnd][SymbolId:{0}] Disallow instancing",symbolId)});
                return;
            }

            // No definition is open, so there is nothing to end besides material tracking.
            if (_symbolConverter.GetMeshForSymbolDefinitionBeingCreated() == null)
            {
                _symbolConverter.EndInstanceMaterialTracking();
                return;
            }

            LogWriter(currentIndentation,new[] {string.Format("[OnInstanceEnd][SymbolId:{0}] Creating new symbol definition",symbolId)});
            // Finishes the definition opened in OnInstanceBegin, with the owning element's info.
            _symbolConverter.EndSymbolDefinition(symbolElementInfo);
        }

        /// <summary>
        /// Retries all symbol instances that could not be placed. For each element still reported
        /// as failed, its fallback mesh is emptied and taken out of its layer, but only when that
        /// mesh has no other instances.
        /// </summary>
        public void TryToAddFailedInstances()
        {
            var failedInstances = _symbolConverter.TryAddingAllFailedInstances();
            foreach (var failedInstance in failedInstances)
            {
                LogWriter(string.Format("[ElementId:{0}] Getting removed",failedInstance), currentIndentation);
                if (_elementIdToMeshMap.ContainsKey(failedInstance))
                {
                    Mesh failedMesh = ExportSettings.ExportFile.Meshes[_elementIdToMeshMap[failedInstance]];
                    // A mesh with more than one instance is shared and stays intact.
                    if (failedMesh.Instances.Count <= 1)
                    {
                        // The mesh is emptied but stays in the list, so the indices in
                        // _elementIdToMeshMap and the layers stay valid.
                        failedMesh.FacesByMaterial.Clear();
                        failedMesh.Vertices.Clear();
                        failedMesh.Instances.Clear();

                        _layerFinder.DeleteMeshInLayer(failedMesh.Category, failedMesh.ProjectId,
                            _elementIdToMeshMap[failedInstance]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds one tessellated piece of geometry to the current mesh, unless the symbol converter
        /// says this geometry is already covered by an existing symbol.
        /// </summary>
        public void OnPolymesh(PolymeshTopology node)
        {
            LogWriter(currentIndentation,new []
            {
                string.Format("[OnPolymesh] Starting for [ElementId:{0}/skipGeometryRendering:{1}/isTransformStackIdentity:{2}].",
                    _elementStack.Peek().ElementId , _symbolConverter.SkipGeometryProcessing(),
                    _transformStack.Peek().IsIdentity)});
            if (_symbolConverter.SkipGeometryProcessing())
            {
                return;
            }

            // Points use the geometry transform; the world transform and current material id are
            // passed alongside.
            MeshConverter.ConvertPolymesh(GetCurrentMesh(), node, _transformStack.Peek(), _realTransformStack.Peek(),
                _materialFinder.CurrentMaterialId);
        }

        /// <summary>
        /// Geometry goes into the symbol definition being built, if there is one, and otherwise
        /// into the top element's mesh.
        /// </summary>
        private Mesh GetCurrentMesh()
        {
            var mesh = _symbolConverter.GetMeshForSymbolDefinitionBeingCreated();
            LogWriter(currentIndentation,new[]{string.Format("[GetCurrentMesh] Using SymbolConverterMesh {0}",mesh != null)});
            return mesh ?? _elementStack.Peek().Mesh;
        }

        /// <summary>
        /// Called before the polymeshes it colours; updates the current material for both the
        /// symbol converter and the material finder.
        /// </summary>
        public void OnMaterial(MaterialNode node)
        {
            var nodeMaterialId = node.MaterialId.IntegerValue;
            LogWriter(currentIndentation,new[] {string.Format("[OnMaterial] Hit material node. [MaterialId:{0}/_checkForSymbolMaterial:{1}]",node.MaterialId,_symbolConverter._checkForSymbolMaterial)});
            // While the flag is set, the material id is also recorded for the symbol.
            if (_symbolConverter._checkForSymbolMaterial)
            {
                _symbolConverter.AddMaterialIndex(nodeMaterialId);
            }

            // Integer value of the material id; polymeshes and decals key faces by this number.
            _symbolConverter._CurrentMaterialId = node.MaterialId.IntegerValue;
            _materialFinder.AddMaterial(ExportSettings, node);
        }

        /// <summary>
        /// Lights are stored with their full world transform, not the symbol-local one.
        /// </summary>
        public void OnLight(LightNode node)
        {
            _materialFinder.AddLight(node,
                _realTransformStack.Peek().Multiply(node.GetTransform()).ToTransform());
        }

        #endregion
    }
}
