/*
 * Builds reusable symbol definitions during a Revit export and turns their placements into
 * triangle mesh instances. BeginSymbolDefinition pushes a creation frame that collects one
 * TriangleMesh per current material. EndSymbolDefinition pops that frame, registers its non-empty
 * meshes in ExportDataHolder, and either instances the symbol or, when it produced no meshes and
 * no nested symbols, parks the placement for TryAddingAllFailedInstances. A definition ended while
 * another is still open is recorded as a nested symbol of its parent, and it is instanced with the
 * composed transform only when the outermost one is. Instances wait in MeshInstanceTempList until
 * AddMeshInstanceTempsToWelmeTor gives each a GUID and updates the live link lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using WelmeTor.Plugin.Revit.Utility;
using WelmeTor.FileStream;
using Transform = Autodesk.Revit.DB.Transform;
namespace WelmeTor.Plugin.Revit.Exporter
{
    internal class SymbolConverter
    {
        private readonly ExportSettings _exportSettings;
        private readonly LayerFinder _layerFinder;

        /// <summary>
        /// Definitions are stored by EndSymbolDefinition, and BeginSymbolDefinition reuses an
        /// existing entry. A symbol defined again therefore keeps accumulating into the same
        /// object.
        /// </summary>
        private readonly Dictionary<ElementId, SymbolDefinition> _symbolDefinitionTable =
            new Dictionary<ElementId, SymbolDefinition>();

        private readonly Dictionary<ElementId, List<SymbolInstanceMaterials>> _symbolMaterialTable =
            new Dictionary<ElementId, List<SymbolInstanceMaterials>>();

        // For symbols with zero geometry
        private readonly Dictionary<ElementId, List<SymbolFailedInstance>> _symbolFailedInstances =
            new Dictionary<ElementId, List<SymbolFailedInstance>>();

        /// <summary>
        /// Holds the open definitions, innermost on top. The constructor pushes a null sentinel, so
        /// Peek never meets an empty stack and a null top means no definition is open.
        /// EndSymbolDefinition never pops that sentinel.
        /// </summary>
        private readonly Stack<SymbolCreationInfo> _symbolCreationInfoStack = new Stack<SymbolCreationInfo>();
        /// <summary>
        /// Pending instances; the list is emptied after each flush.
        /// </summary>
        public List<MeshInstanceTemp> MeshInstanceTempList = new List<MeshInstanceTemp>();

        /// <summary>
        /// Material ids gathered for each symbol whose tracking is active. AddMaterialIndex appends
        /// to every active entry, so an outer open symbol also collects the materials of the
        /// symbols nested in it.
        /// </summary>
        public Dictionary<ElementId, SymbolInstanceMaterials> _symbolIdToMaterialIds 
            = new Dictionary<ElementId, SymbolInstanceMaterials>();
        
        /// <summary>
        /// Read through CurrentSymbolId; its top is the fallback symbol id when no definition is
        /// open.
        /// </summary>
        public Stack<ElementId> _symbolIdStack = new Stack<ElementId>();
        
        /// <summary>
        /// Per-symbol flag returned by IgnoreNextEndSymbolDefinition; a missing id counts as false.
        /// </summary>
        public Dictionary<ElementId, bool> _SymbolIdToInstanceDefinedState = new Dictionary<ElementId, bool>();
        
        public SymbolConverter(ExportSettings exportSettings, LayerFinder layerFinder)
        {
            _exportSettings = exportSettings;
            _layerFinder = layerFinder;
            _symbolCreationInfoStack.Push(null);
        }

        /// <summary>
        /// Starts, or restarts with an empty list, the material set for the symbol.
        /// </summary>
        public void StartInstanceMaterialTracking(ElementId symbolId)
        {
            _symbolIdToMaterialIds[symbolId] = new SymbolInstanceMaterials();
        }

        public void EndInstanceMaterialTracking(ElementId symbolId)
        {
            _symbolIdToMaterialIds.Remove(symbolId);
        }

        public ElementId CurrentSymbolId
        {
            get
            {      
                if (_symbolIdStack.Count == 0)
                    return ElementId.InvalidElementId;

                return _symbolIdStack.Peek();
            }
        }

        public bool CheckForSymbolMaterial => _symbolIdToMaterialIds.ContainsKey(CurrentSymbolId);

        /// <summary>
        /// Each id is added once per set, so every list holds distinct materials in first-seen
        /// order.
        /// </summary>
        public void AddMaterialIndex(ElementId materialId)
        {
            foreach (var materialIds in _symbolIdToMaterialIds.Values)
                if(!materialIds.MaterialIds.Contains(materialId))
                    materialIds.MaterialIds.Add(materialId);
        }

        #region Symbol creation

        /// <summary>
        /// The transform stored with the frame becomes the instance transform at
        /// EndSymbolDefinition, or the nested transform if a parent definition is still open.
        /// </summary>
        public void BeginSymbolDefinition(ElementId symbolId, Transform transform)
        {
            SymbolDefinition symbol;
            if (!_symbolDefinitionTable.TryGetValue(symbolId, out symbol))
                symbol = new SymbolDefinition(symbolId);

            _symbolCreationInfoStack.Push(new SymbolCreationInfo(symbol, transform));
            StartInstanceMaterialTracking(symbolId);
        }

        public void EndSymbolDefinition(ElementExportInfo elementInfo)
        {
            // Only the null sentinel is on top, so there is no frame to close. The only cleanup is
            // dropping a tracking entry keyed by InvalidElementId, and only when the current
            // symbol id is tracked.
            if (_symbolCreationInfoStack.Peek() == null)
            {
                if(CheckForSymbolMaterial)
                    EndInstanceMaterialTracking(ElementId.InvalidElementId);
                
                return;
            }
            var info = _symbolCreationInfoStack.Pop();

            // Stored before instancing, so that CreateSymbolInstance and later retries find the
            // definition.
            _symbolDefinitionTable[info.Definition.SymbolId] = info.Definition;
            var symbolId = info.Definition.SymbolId;
            List<ElementId> gatheredMaterialIds;

            if (_symbolIdToMaterialIds.TryGetValue(symbolId, out var materials))
                gatheredMaterialIds = materials.MaterialIds;
            else
            {
                gatheredMaterialIds = new List<ElementId>();
            }

            // A single InvalidElementId entry is replaced by the current material when one is set;
            // for example, [Invalid] becomes [CurrentMaterialId]. The mesh lookup below then uses
            // that id as its key.
            if (gatheredMaterialIds.Count == 1 && 
                gatheredMaterialIds[0] == ElementId.InvalidElementId &&
                ExportDataHolder.CurrentMaterialId != ElementId.InvalidElementId)
            {
                gatheredMaterialIds.Clear();
                gatheredMaterialIds.Add(ExportDataHolder.CurrentMaterialId);
            }

            Logger.CurrentIndentation++;

            // Created before the loop, so CreateSymbolInstance can index this map for the symbol
            // even when no mesh is added.
            if (!ExportDataHolder._SymbolIdToMeshGuidsMap.ContainsKey(symbolId))
                ExportDataHolder._SymbolIdToMeshGuidsMap[symbolId] = new List<Guid>();

            var atLeastOneMeshCreated = false;

            for (var i = 0; i < gatheredMaterialIds.Count; i++)
            {
                var materialId = gatheredMaterialIds[i];

                var triangleMeshCreated =
                    info.MaterialIdToTriangleMeshMap.TryGetValue(materialId, out var triangleMesh);
                // A material with no mesh, or with an empty mesh, in this frame contributes
                // nothing.
                if (!triangleMeshCreated || triangleMesh.NVertices == 0 || triangleMesh.NIndices == 0)
                    continue;

                var materialFound = ExportDataHolder._MaterialGuidMap.TryGetValue(materialId, out var materialGuid);

                // An unresolved invalid material falls back to the current material when it is the
                // only one, otherwise to the default material. If that material also has no GUID,
                // the mesh is skipped.
                if (!materialFound && materialId == ElementId.InvalidElementId)
                {
                    if (gatheredMaterialIds.Count == 1 && ExportDataHolder.CurrentMaterialId != ElementId.InvalidElementId)
                    {
                        materialId = ExportDataHolder.CurrentMaterialId;
                        materialFound = ExportDataHolder._MaterialGuidMap.TryGetValue(materialId, out materialGuid);                        
                    }
                    else
                    {
                        materialId = ExportDataHolder.DefaultMaterialId;
                        materialFound = ExportDataHolder._MaterialGuidMap.TryGetValue(materialId, out materialGuid);
                    }
                }

                if (materialFound)
                {
                    Logger.CurrentIndentation--;
                    var meshAlreadyExists = ExportDataHolder._MeshIdToMeshMap.ContainsKey(triangleMesh.Id);
                    _exportSettings.ExportingForm.AddMesh();
                    _exportSettings.ExportingForm.AddInstance();
                    // Additional mapping for mesh instances creation
                    ExportDataHolder._MeshIdToMeshMap[triangleMesh.Id] = triangleMesh;
                    ExportDataHolder._MeshIdToElementIdMap[triangleMesh.Id] = elementInfo.ElementId;

                    // CreateSymbolInstance matches Definition.MaterialIds and the symbol's mesh
                    // GUID list by position. Each found material therefore adds one entry to the
                    // first list and at most one new GUID to the second.
                    info.Definition.MaterialIds.Add(materialId);

                    // Mapping for instance definition
                    if (ExportDataHolder._SymbolIdToMeshGuidsMap[symbolId].LastIndexOf(triangleMesh.Id) == -1)
                    {
                        ExportDataHolder._SymbolIdToMeshGuidsMap[symbolId].Add(triangleMesh.Id);
                    }

                    if(!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(symbolId))
                        ExportDataHolder._ElementRelationIdToElementId[symbolId] = new List<ElementId>();

                    ExportDataHolder._ElementRelationIdToElementId[symbolId].Add(symbolId);
                    atLeastOneMeshCreated = true;
                }
            }

            // A symbol whose content is only nested symbols is still instanced, so that its nested
            // symbols get placed.
            if (atLeastOneMeshCreated || info.Definition.NestedSymbols.Count > 0)
            {
                CreateSymbolInstance(
                    info.Definition,
                    info.Transform,
                    elementInfo.ElementId,
                    elementInfo.UniqueId,
                    elementInfo.Category,
                    info.Definition.MaterialIds);
            }
            else
            {
                    // With no geometry yet, the element, transform, category and materials are
                    // kept so that TryAddingAllFailedInstances can retry once the symbol has
                    // meshes.
                    if (!_symbolFailedInstances.ContainsKey(symbolId))
                        _symbolFailedInstances.Add(symbolId, new List<SymbolFailedInstance>());

                    _symbolFailedInstances[symbolId].Add(new SymbolFailedInstance(
                        elementInfo.ElementId,
                        elementInfo.UniqueId,
                        info.Transform,
                        elementInfo.Category,
                        gatheredMaterialIds
                    ));
            }

            // Tracking ends for this symbol only; outer symbols keep the materials they have
            // gathered.
            EndInstanceMaterialTracking(symbolId);
        }

        /// <summary>
        /// Retries the parked placements of each symbol that now has mesh GUIDs and a stored
        /// definition, and returns the element ids whose retry reported success. An exception ends
        /// the retries silently, but the pending queue is still flushed and the ids gathered so far
        /// are returned.
        /// </summary>
        public List<ElementId> TryAddingAllFailedInstances()
        {
            var updatedInstances = new List<ElementId>();

            try
            {
                foreach (var symbolId in _symbolFailedInstances.Keys)
                {
                    if (!IsSymbolMeshDefined(symbolId) ||
                        !_symbolDefinitionTable.ContainsKey(symbolId) ||
                        !_symbolFailedInstances.ContainsKey(symbolId))
                        continue;

                    var symbol = _symbolDefinitionTable[symbolId];

                    foreach (var failedInstance in _symbolFailedInstances[symbolId])
                    {
                        if (CreateSymbolInstance(
                            symbol,
                            failedInstance.Transform,
                            failedInstance.ElementId,
                            failedInstance.UniqueId,
                            failedInstance.Category,
                            failedInstance.MaterialIds))
                        {
                            updatedInstances.Add(failedInstance.ElementId);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            try
            {
                AddMeshInstanceTempsToWelmeTor();
            }
            catch (Exception)
            {
            }

            return updatedInstances;
        }

        /// <summary>
        /// Returns null when no definition is open. Otherwise it returns the frame's mesh for
        /// ExportDataHolder.CurrentMaterialId, which is created on first request.
        /// </summary>
        public TriangleMesh GetMeshForSymbolDefinitionBeingCreated()
        {
            return _symbolCreationInfoStack.Peek()?.TriangleMesh;
        }

        /// <summary>
        /// Returns false at the sentinel, where no definition is open.
        /// </summary>
        public bool DoesSymbolCreationHaveTriangleMeshes()
        {
            var symbolCreationInfo = _symbolCreationInfoStack.Peek();

            return symbolCreationInfo != null && symbolCreationInfo.TriangleMeshes.Count > 0;
        }

        #endregion

        public bool IsSymbolDefined(ElementId symbolId)
        {
            return _symbolDefinitionTable.ContainsKey(symbolId);
        }

        /// <summary>
        /// True only when EndSymbolDefinition has recorded at least one mesh GUID for the symbol.
        /// </summary>
        public bool IsSymbolMeshDefined(ElementId symbolId)
        {
            return ExportDataHolder._SymbolIdToMeshGuidsMap.TryGetValue(symbolId, out var meshIds) && meshIds.Count > 0;
        }

        public bool CheckWhetherInstanceIsNested()
        {
            // This must be filled with symbolId during symbol creation
            // Is done for checking nesting
            return _symbolCreationInfoStack.Peek() != null;
        }

        public bool IgnoreNextEndSymbolDefinition(ElementId symbolId)
        {
            return (_SymbolIdToInstanceDefinedState.TryGetValue(symbolId, out var value) ? value : false);
        }

        /// <summary>
        /// The innermost open definition's id wins over the top of _symbolIdStack. The result is
        /// false when neither source yields a valid id.
        /// </summary>
        public bool GetCurrentSymbolId(out ElementId symbolId)
        {
            //GeometryInstance [SymbolDefinition]
            //GeometryElement [Top element handler but not skipped if nested for independent rendering]
            symbolId = CurrentSymbolId;

            var symbolCreationInfo = _symbolCreationInfoStack.Peek();
            if (symbolCreationInfo != null)
            {
                symbolId = symbolCreationInfo.Definition.SymbolId;
            }

            return symbolId != ElementId.InvalidElementId;
        }

        /// <summary>
        /// Returns InvalidElementId when no definition is open, else the innermost open symbol.
        /// </summary>
        public ElementId GetNestedInstanceSymbolId()
        {
            if (!CheckWhetherInstanceIsNested())
                return ElementId.InvalidElementId;

            return _symbolCreationInfoStack.Peek().Definition.SymbolId;
        }

        /// <summary>
        /// True only when a symbol id is found and that symbol's flag in
        /// _SymbolIdToInstanceDefinedState is set.
        /// </summary>
        public bool SkipGeometryRendering
        {
            get
            {
                //GeometryElement [Top element handler but not skipped if nested for independent rendering]
                var geometryElementFound = GetCurrentSymbolId(out var id);

                if (geometryElementFound == false)
                    return false;

                //GeometryInstance[ SymbolDefinition]
                return IgnoreNextEndSymbolDefinition(id);
            }
        }

        /// <summary>
        /// Requires a stored definition and active material tracking for the symbol, and returns
        /// false if either is missing. Otherwise it instances the symbol with the tracked material
        /// ids.
        /// </summary>
        public bool CreateSymbolInstance(ElementId symbolId,
            Transform transform,
            ElementId elementId,
            string uniqueId,
            Category category)
        {
            var symbol = _symbolDefinitionTable.TryGetValue(symbolId, out var result) ? result : null;
            if (symbol == null)
                return false;

            if (_symbolIdToMaterialIds.ContainsKey(symbolId) == false)
                return false;

            var materialIds = _symbolIdToMaterialIds[symbolId].MaterialIds;

            return CreateSymbolInstance(symbol, transform, elementId, uniqueId, category, materialIds);
        }

        /// <summary>
        /// Returns true when at least one part of the symbol was instanced, or, inside an open
        /// definition, when the placement was recorded as nested.
        /// </summary>
        private bool CreateSymbolInstance(SymbolDefinition symbol,
            Transform transform,
            ElementId elementId,
            string uniqueId,
            Category category,
            List<ElementId> materialIds = null)
        {
            var success = true;
            var creationInfo = _symbolCreationInfoStack.Peek();
            var symbolId = symbol.SymbolId;
            // Inside another symbol definition -> store definition inside parent
            if (creationInfo != null)
            {
                creationInfo.Definition.NestedSymbols.Add(new NestedSymbolDefinition(transform, symbol));
                return true;
            }
            // The indexer throws if the symbol has no mesh list; EndSymbolDefinition creates one
            // before it stores a definition.
            var ok = ExportDataHolder._SymbolIdToMeshGuidsMap[symbol.SymbolId];
            // Mesh GUIDs and material ids are paired by index, so both lists must have the same
            // length. Otherwise no meshes are instanced here, and success stays false unless a
            // nested symbol succeeds.
            if (ExportDataHolder._SymbolIdToMeshGuidsMap.TryGetValue(symbol.SymbolId, out var meshIds)
                && meshIds != null && meshIds.Count > 0 && meshIds.Count == materialIds.Count)
            {
                for (var i = 0; i < meshIds.Count; i++)
                {
                    var meshId = meshIds[i];
                    var materialId = materialIds[i];

                    var meshFound = ExportDataHolder._MeshIdToMeshMap.TryGetValue(meshId, out var mesh);
                    var materialFound = ExportDataHolder._MaterialGuidMap.TryGetValue(materialId, out var materialGuid);

                    // A pair missing its mesh or its material GUID is skipped without affecting
                    // success.
                    if (meshFound && materialFound)
                    {
                        MeshInstanceTempList.Add(new MeshInstanceTemp()
                        {
                            MeshId = mesh.Id,
                            MaterialId = materialGuid,
                            Transform = transform,
                            ElementId = elementId,
                            UniqueId = uniqueId,
                            Category = category,
                        });

                        if (!ExportDataHolder._ElementIdToMeshIdMap.ContainsKey(elementId))
                            ExportDataHolder._ElementIdToMeshIdMap.Add(elementId, new List<Guid>());

                        ExportDataHolder._ElementIdToMeshIdMap[elementId].Add(mesh.Id);
                    }
                }
                // Flushed before the nested symbols are handled, so their instances are created
                // after the parent's own meshes.
                AddMeshInstanceTempsToWelmeTor();
            }
            else
            {
                success = false;
            }

            // Nested placements compose transforms parent first. For example, a parent moved by
            // (10,0,0) and a child offset by (0,5,0) put the child at (10,5,0).
            if (symbol.NestedSymbols.Count > 0)
            {
                Logger.CurrentIndentation++;
                foreach (var nestedSymbol in symbol.NestedSymbols)
                {
                    if (CreateSymbolInstance(nestedSymbol.Symbol,
                        transform.Multiply(nestedSymbol.Transform),
                        elementId, uniqueId, category,
                        nestedSymbol.Symbol.MaterialIds))
                        success = true;
                }
                Logger.CurrentIndentation--;
            }

            return success;
        }

        /// <summary>
        /// Empties the pending queue without creating instances.
        /// </summary>
        public void ClearMeshInstanceTemps(bool fromElementEnd = false)
        {

            if (fromElementEnd && MeshInstanceTempList.Count > 0)
            {
                foreach(var temp in MeshInstanceTempList)
                {
                    
                }
                
            }

            MeshInstanceTempList.Clear();
        }

        /// <summary>
        /// Creates each queued instance in insertion order, then empties the queue.
        /// </summary>
        public void AddMeshInstanceTempsToWelmeTor()
        {
            // Mesh Instance Create events for triangle mesh case
            foreach (var temp in MeshInstanceTempList)
            {
                AddNewMeshInstance(temp);
            }

            ClearMeshInstanceTemps();
        }

        private void AddNewMeshInstance(MeshInstanceTemp temp)
        {
            if (!ExportDataHolder._ElementIdToInstanceGuidMap.ContainsKey(temp.ElementId))
                ExportDataHolder._ElementIdToInstanceGuidMap.Add(temp.ElementId, new List<Guid>());

            // ElementIdToDocumentGuid must already hold the element, or its indexer throws. The
            // instance GUID is hashed from the document GUID, the element id and the number of
            // instances the element already has; for example, the element's third instance uses
            // the count "2".
            var docGuid = ExportDataHolder.ElementIdToDocumentGuid[temp.ElementId];

            // Document guid is crucial for uniqueness of RVM mesh instances
            Guid meshInstanceGuid = Utils.GetMeshInstanceHashedGuid(docGuid, temp.ElementId.ToString(),
                          (ExportDataHolder._ElementIdToInstanceGuidMap[temp.ElementId]).Count.ToString());

            // The element GUID uses the same document GUID and element id, so all instances of an
            // element share it.
            var elementGuid = Utils.GetElementHashedGuid(ExportDataHolder.ElementIdToDocumentGuid[temp.ElementId], temp.ElementId.ToString());
            // Additional stuff for properties 
            _layerFinder.AddLayer(docGuid, temp.ElementId, temp.Category);

            var meshInstance = new TriangleMeshInstance
            {
                Id = meshInstanceGuid,
                MeshId = temp.MeshId,
                MaterialId = temp.MaterialId,
                Transform = temp.Transform.ToTransform(),
                ElementId = elementGuid
            };

            // Recorded after hashing, so the next instance of this element sees a count one
            // higher.
            ExportDataHolder._ElementIdToInstanceGuidMap[temp.ElementId].Add(meshInstance.Id);
            ExportDataHolder._InstanceGuidToInstanceMap[meshInstance.Id] = meshInstance;
            ExportDataHolder._InstanceGuidToMeshGuidMap[meshInstance.Id] = meshInstance.MeshId;

            // During a live link update, the instance is listed as created or updated according to
            // its element's state and is removed from the delete list. Log suppression is lifted
            // for this step and restored afterwards.
            if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
            {
                var suppressLog = Logger.ForceSuppressLog;
                Logger.ForceSuppressLog = false;
                if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementCreate(temp.ElementId))
                {
                    ExportDataHolder.LiveLinkUpdater.MeshInstanceCreateList.Add(meshInstance.Id);
                    ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.Remove(meshInstance.Id);
                }
                else if (ExportDataHolder.LiveLinkUpdater.IsElementIdInElementUpdate(temp.ElementId))
                {
                    ExportDataHolder.LiveLinkUpdater.MeshInstanceUpdateList.Add(meshInstance.Id);
                    ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.Remove(meshInstance.Id);
                }
                Logger.ForceSuppressLog = suppressLog;
            }
            _exportSettings.ExportingForm.AddInstance();
        }

        #region SymbolCreationInfo

        /// <summary>
        /// One open definition: the symbol, its placement transform and one TriangleMesh per
        /// material id.
        /// </summary>
        private class SymbolCreationInfo
        {
            public readonly SymbolDefinition Definition;

            public readonly Dictionary<ElementId, TriangleMesh> MaterialIdToTriangleMeshMap =
                new Dictionary<ElementId, TriangleMesh>();

            public readonly Transform Transform;

            /// <summary>
            /// TriangleMeshes and MaterialIds return new lists on every read.
            /// </summary>
            public List<TriangleMesh> TriangleMeshes => MaterialIdToTriangleMeshMap.Values.ToList();

            public List<ElementId> MaterialIds => MaterialIdToTriangleMeshMap.Keys.ToList();

            /// <summary>
            /// Returns the mesh for ExportDataHolder.CurrentMaterialId, creating it on first use.
            /// Its GUID is hashed from the project GUID, the symbol id and the number of meshes
            /// already in this frame; for example, the third material seen gets index "2".
            /// </summary>
            public TriangleMesh TriangleMesh
            {
                get
                {
                    if (MaterialIdToTriangleMeshMap.TryGetValue(ExportDataHolder.CurrentMaterialId,
                        out var currentTriangleMesh))
                    {
                        return currentTriangleMesh;
                    }

                    var symbolId = Definition.SymbolId.ToString();
                    var indexInCache = MaterialIdToTriangleMeshMap.Count;
                    var triangleMesh = new TriangleMesh(Utils.GetMeshHashedGuid(ExportDataHolder.ProjectGuid, symbolId, indexInCache.ToString()));
                    MaterialIdToTriangleMeshMap.Add(ExportDataHolder.CurrentMaterialId, triangleMesh);
                    return triangleMesh;

                }
            }

            public SymbolCreationInfo(SymbolDefinition definition, Transform transform)
            {
                Definition = definition;
                Transform = transform;
            }
        }

        #endregion

        #region SymbolFailedInstance

        /// <summary>
        /// A placement whose symbol had no geometry at EndSymbolDefinition, kept for a retry.
        /// </summary>
        private class SymbolFailedInstance
        {
            public readonly ElementId ElementId;
            
            public readonly string UniqueId;

            public readonly Transform Transform;

            public readonly Category Category;

            public readonly List<ElementId> MaterialIds = new List<ElementId>();

            public SymbolFailedInstance(ElementId elementId, 
                string uniqueId, 
                Transform transform, 
                Category category, 
                List<ElementId> materialIds = null)
            {
                ElementId = elementId;
                UniqueId = uniqueId;
                Transform = transform;
                Category = category;

                // Materials are copied into the instance's own list; null or empty input leaves
                // that list empty.
                if(materialIds != null && materialIds.Count > 0)
                    MaterialIds.AddRange(materialIds);
            }
        }

        #endregion
    }
}
