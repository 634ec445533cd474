/*
 * Collects symbol geometry during a Revit export into shared meshes and places each element as an
 * instance of one of those meshes in the export file. BeginSymbolDefinition pushes a creation
 * frame whose Mesh callers fill through GetMeshForSymbolDefinitionBeingCreated.
 * EndSymbolDefinition pops the frame, stores the definition, registers the mesh in
 * ExportFile.Meshes and instantiates it. Materials reported through AddMaterialIndex go into every
 * tracking set in MaterialIndexes, and the set at index 0 decides whether an instance reuses a
 * stored mesh variant or gets a copy with remapped materials. Instances are queued in MeshTempList
 * and flushed by AddMeshTempsToWelmeTor, while symbols that have no geometry yet are parked and
 * retried by TryAddingAllFailedInstances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format.Util;

using static WelmeTor.Integration.Revit.Utility.ConvertUtility;
using Mesh = WelmeTor.Format.Resources.Geometry.Mesh;
using Face = WelmeTor.Format.Resources.Geometry.Face;

namespace WelmeTor.Integration.Revit.Exporter
{
    class SymbolConverter
    {
        // Member variables
        readonly Dictionary<SymbolIdentifier, SymbolDefinition> _symbolDefinitionTable = new Dictionary<SymbolIdentifier, SymbolDefinition>();
        /// <summary>
        /// CreateSymbolInstance reads this list at the same index as the matching material set in
        /// _symbolMaterialTable. EndSymbolDefinition appends a mesh only when the symbol has faces,
        /// but it appends a material set for nested-only symbols too.
        /// </summary>
        readonly Dictionary<SymbolIdentifier, List<Mesh>> _symbolMeshTable = new Dictionary<SymbolIdentifier, List<Mesh>>();
        /// <summary>
        /// One material set per stored mesh variant of a symbol, compared by exact order against an
        /// instance's material list.
        /// </summary>
        readonly Dictionary<SymbolIdentifier, List<SymbolInstanceMaterials>> _symbolMaterialTable = new Dictionary<SymbolIdentifier, List<SymbolInstanceMaterials>>();
        /// <summary>
        /// Instances whose symbol had neither faces nor nested symbols when its definition ended;
        /// they are kept for the retry in TryAddingAllFailedInstances.
        /// </summary>
        readonly Dictionary<SymbolIdentifier, List<SymbolFailedInstance>> _symbolFailedInstances = new Dictionary<SymbolIdentifier, List<SymbolFailedInstance>>();
        /// <summary>
        /// True between StartInstanceMaterialTracking and EndInstanceMaterialTracking;
        /// EndSymbolDefinition checks it to close tracking when no frame is open.
        /// </summary>
        public bool _checkForSymbolMaterial;
        public Dictionary<SymbolIdentifier, bool> _SymbolIdToInstanceDefinedState = new Dictionary<SymbolIdentifier, bool>();
        /// <summary>
        /// Open definitions, innermost on top; the bottom entry is a null sentinel, so a null Peek
        /// means no definition is being built.
        /// </summary>
        readonly Stack<SymbolCreationInfo> _symbolCreationInfoStack = new Stack<SymbolCreationInfo>();
        /// <summary>
        /// Fallback identifier that GetCurrentSymbolIdentifier returns when no definition frame is
        /// open.
        /// </summary>
        public SymbolIdentifier _CurrentSymbolIdentifier = new SymbolIdentifier();
        readonly ExportSettings _exportSettings;
        /// <summary>
        /// Position of each registered mesh in ExportFile.Meshes, recorded just before the Add, so
        /// it equals the list's Count at that moment.
        /// </summary>
        public Dictionary<Mesh, int> MeshIndexes = new Dictionary<Mesh, int>();
        /// <summary>
        /// Instances waiting to be written to their meshes by AddMeshTempsToWelmeTor.
        /// </summary>
        public List<MeshTemp> MeshTempList = new List<MeshTemp>();
        /// <summary>
        /// Material sets with the innermost open definition at index 0; the set added by the
        /// constructor stays last, so a Count of 1 means no tracking is open.
        /// </summary>
        public List<SymbolInstanceMaterials> MaterialIndexes = new List<SymbolInstanceMaterials>();
        /// <summary>
        /// Substituted by EndSymbolDefinition when the only material recorded is the invalid id.
        /// </summary>
        public int _CurrentMaterialId = ElementId.InvalidElementId.IntegerValue;
        public bool _ignoreNextEndSymbolDefinition = false;

        private LayerFinder _layerFinder;

        public SymbolConverter(ExportSettings exportSettings, LayerFinder layerFinder)
        {
            _exportSettings = exportSettings;
            _layerFinder = layerFinder;
            // The sentinel lets Peek return null instead of throwing when nothing is open;
            // EndSymbolDefinition, CheckWhetherInstanceIsNested and CreateSymbolInstance rely on
            // this.
            _symbolCreationInfoStack.Push(null);
            // Base set that stays at the end of MaterialIndexes and collects every material passed
            // to AddMaterialIndex.
            MaterialIndexes.Add(new SymbolInstanceMaterials(null));
        }

        public SymbolIdentifier GetSymbolIdentifier(Guid projectId, ElementId symbolId)
        {
            return new SymbolIdentifier { ProjectId = projectId, SymbolId = symbolId };
        }

        /// <summary>
        /// Inserting at index 0 makes the new set the innermost one; because AddMaterialIndex
        /// writes to all sets, an outer definition's set also gathers the materials of nested ones.
        /// </summary>
        public void StartInstanceMaterialTracking()
        {
            _checkForSymbolMaterial = true;
            MaterialIndexes.Insert(0, new SymbolInstanceMaterials(null));
        }

        /// <summary>
        /// Must pair with StartInstanceMaterialTracking, otherwise this would remove a set that
        /// another open definition or the base slot still needs.
        /// </summary>
        public void EndInstanceMaterialTracking()
        {
            _checkForSymbolMaterial = false;
            MaterialIndexes.RemoveAt(0);
        }

        /// <summary>
        /// Duplicates are skipped, so each set keeps first-seen order, for example 5, 7, 5 gives
        /// [5, 7]; order matters because CreateSymbolInstance compares sets with SequenceEqual.
        /// </summary>
        public void AddMaterialIndex(int materialId)
        {
            MaterialIndexes.ForEach(delegate (SymbolInstanceMaterials instance)
            {
                if (!instance.MaterialIds.Contains(materialId)) { instance.MaterialIds.Add(materialId); }
            });
        }

        /// <summary>
        /// An already stored definition object is reused, but the frame always starts with a fresh
        /// empty Mesh and keeps the transform for placing the instance at the end.
        /// </summary>
        public void BeginSymbolDefinition(SymbolIdentifier identifier, Autodesk.Revit.DB.Transform transform)
        {
            if (!_symbolDefinitionTable.TryGetValue(identifier, out SymbolDefinition symbol))
            {
                symbol = new SymbolDefinition(identifier.ProjectId, identifier.SymbolId);
            }

            _symbolCreationInfoStack.Push(new SymbolCreationInfo(symbol, transform));
            StartInstanceMaterialTracking();
        }

        public void EndSymbolDefinition(ElementExportInfo elementInfo)
        {
            // Only the sentinel is left, so nothing is popped; material tracking is closed only if
            // the flag shows it is still open.
            if(_symbolCreationInfoStack.Peek() == null)
            {
                ExportContext.LogWriter(3, new string[] { $"[EndSymbolDefinition _symbolCreationInfoStack is 0" });
                if (_checkForSymbolMaterial)
                {
                    ExportContext.LogWriter(3, new string[] { $"[EndSymbolDefinition] Ending material tracking when _symbolCreationInfoStack.Peek() == null" });
                    EndInstanceMaterialTracking();
                }
                return;
            }

            SymbolCreationInfo symbolCreationInfo = _symbolCreationInfoStack.Pop();

            // Stored under the definition's own identifier, while the mesh, material and failed
            // tables below use an identifier built from the element's ProjectId and the same
            // SymbolId.
            _symbolDefinitionTable[symbolCreationInfo.Definition.SymbolIdentifier] = symbolCreationInfo.Definition;

            ElementId symbolId = symbolCreationInfo.Definition.SymbolId;
            SymbolIdentifier identifier = GetSymbolIdentifier(elementInfo.ProjectId, symbolId);

            // This is the live list of the innermost set, not a copy, so the clear below also
            // changes MaterialIndexes[0], which is stored into _symbolMaterialTable further down.
            List<int> materialIds = MaterialIndexes[0].MaterialIds;

            // Example: if the only material seen is the invalid id (-1) and _CurrentMaterialId is
            // 12, the list becomes [12].
            if (materialIds.Count == 1 && materialIds[0] == ElementId.InvalidElementId.IntegerValue && _CurrentMaterialId != ElementId.InvalidElementId.IntegerValue)
            {
                ExportContext.LogWriter(1, new string[] { $"[EndSymbolDefinition] Detected invalid material Id. Assigning the ExportDataHolder material [MaterialIdAssigned:{_CurrentMaterialId}]" });
                materialIds.Clear();
                materialIds.Add(_CurrentMaterialId);
            }
            // This case is only logged; the definition is still processed.
            if (materialIds.Contains(ElementId.InvalidElementId.IntegerValue))
            {
                ExportContext.LogWriter(1, new string[] { $"[EndSymbolDefinition][Error] Detected invalid material Id in materialIds. [CurrentMaterialId:{_CurrentMaterialId}/MaterialIdsCount:{materialIds.Count}]" });
                //Don't return
            }

            // The symbol counts as a template when any material group holds at least one face.
            bool isValidTemplate = false;
            foreach (KeyValuePair<int, List<Face>> pair in symbolCreationInfo.Mesh.FacesByMaterial)
            {
                if (pair.Value.Count > 0)
                {
                    ExportContext.LogWriter($"[SymbolId:{symbolId}] Allow template creation [FaceCount:{pair.Value.Count}]", ExportContext.currentIndentation);
                    isValidTemplate = true;
                    break;
                }
            }
            // A symbol that has no faces but does have nested symbols still goes through as a
            // template.
            if (isValidTemplate || symbolCreationInfo.Definition.NestedSymbols.Count > 0)
            {
                if (!_symbolMaterialTable.ContainsKey(identifier)) { _symbolMaterialTable[identifier] = new List<SymbolInstanceMaterials>(); }
                _symbolMaterialTable[identifier].Add(MaterialIndexes[0]);

                // The definition's material list is filled only once, by the first ending;
                // CreateSymbolInstance's remap branch treats it as the reference order.
                if (symbolCreationInfo.Definition.MaterialIds.Count == 0) { symbolCreationInfo.Definition.MaterialIds.AddRange(materialIds); }

                // The mesh is registered only when it has at least one material group.
                if(symbolCreationInfo.Mesh.FacesByMaterial.Count > 0)
                {
                    if (!_symbolMeshTable.ContainsKey(identifier)) { _symbolMeshTable[identifier] = new List<Mesh>(); }
                    _symbolMeshTable[identifier].Add(symbolCreationInfo.Mesh);

                    // The mesh id is hashed from the project GUID, the symbol id and the current
                    // mesh count.
                    symbolCreationInfo.Mesh.MeshId = Sha1Short.GetMeshHashedGuid(ExportContext.ProjectGuid, $"{symbolId}", $"{_exportSettings.ExportFile.Meshes.Count}"); 
                    symbolCreationInfo.Mesh.Category = elementInfo.Mesh.Category;
                    symbolCreationInfo.Mesh.ProjectId = elementInfo.Mesh.ProjectId;

                    // Recorded before the Add, so the index is the new mesh's position; with 4
                    // meshes already present it is 4.
                    MeshIndexes[symbolCreationInfo.Mesh] = _exportSettings.ExportFile.Meshes.Count;
                    ExportContext.LogWriter(ExportContext.currentIndentation + 1, new string[] { $"[EndSymbolDefiniton][SymbolId:{symbolId}] Mesh index [{MeshIndexes[symbolCreationInfo.Mesh]}]" });
                    _exportSettings.ExportFile.Meshes.Add(symbolCreationInfo.Mesh);

                    _exportSettings.ExportingForm.AddMesh();
                }

                // Called after the tables are filled so CreateSymbolInstance can find the mesh; if
                // an outer frame is still open after the pop, the symbol becomes a nested symbol
                // of that frame instead.
                ExportContext.LogWriter(ExportContext.currentIndentation + 1, new string[] { $"[EndSymbolDefiniton][SymbolId:{symbolId}] Running CreateSymbolInstance." });
                //Create instance after symbol definition has been stored
                bool createSymbol = CreateSymbolInstance(symbolCreationInfo.Definition, symbolCreationInfo.Transform, elementInfo.ElementId, materialIds);
            }
            else
            {
                // The material list is stored by value, because SymbolFailedInstance copies it
                // with AddRange.
                ExportContext.LogWriter(ExportContext.currentIndentation + 1, new string[] { $"[EndSymbolDefiniton][SymbolId:{symbolId}] Adding to _symbolFailedInstance." });
                if (!_symbolFailedInstances.ContainsKey(identifier)) { _symbolFailedInstances.Add(identifier, new List<SymbolFailedInstance>()); }
                _symbolFailedInstances[identifier].Add(new SymbolFailedInstance(elementInfo.ProjectId, elementInfo.ElementId, symbolCreationInfo.Transform, materialIds));
            }
            // Closes the tracking set opened in BeginSymbolDefinition.
            EndInstanceMaterialTracking();
        }

        /// <summary>
        /// Retries parked instances only for symbols that now have both a stored mesh and a stored
        /// definition, and collects the ElementIds for which CreateSymbolInstance returned true. It
        /// then flushes queued instances in a separate try block, so that a failure in the retry
        /// loop does not prevent the flush.
        /// </summary>
        public List<ElementId> TryAddingAllFailedInstances() //Try adding remaining failedInstances one more time. May have been blocked by delay in material availability.
        {
            List<ElementId> failedElementIdList = new List<ElementId>();
            try
            {
                foreach (SymbolIdentifier identifier in _symbolFailedInstances.Keys)
                {
                    ExportContext.LogWriter($"[SymbolConverter][TryAddingAllFailedInstances][SymbolId:{identifier}]", ExportContext.currentIndentation);
                    if (IsSymbolMeshDefined(identifier) && _symbolDefinitionTable.ContainsKey(identifier) && _symbolFailedInstances.ContainsKey(identifier))
                    {
                        ExportContext.LogWriter($"[SymbolConverter][TryAddingAllFailedInstances][SymbolId:{identifier}] Mesh found", ExportContext.currentIndentation + 1);

                        SymbolDefinition symbolDefinition = _symbolDefinitionTable[identifier];
                        //Create mesh instances
                        foreach (SymbolFailedInstance instance in _symbolFailedInstances[identifier])
                        {
                            // A parked instance with no materials falls back to the definition's
                            // materials inside CreateSymbolInstance.
                            bool createInstance = CreateSymbolInstance(symbolDefinition, instance.Transform, instance.ElementId, instance.MaterialIds);
                            ExportContext.LogWriter($"[TryAddingAllFailedInstances][ElementId:{instance.ElementId}/SymbolId:{identifier}] result of making new instance: {createInstance}", ExportContext.currentIndentation + 1);
                            if (createInstance)
                            {
                                failedElementIdList.Add(instance.ElementId);
                            }
                        }
                    }
                }
                ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"TryAddingAllFailedInstances Completed" });
            }
            catch (Exception e)
            {
                ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"TryAddingAllFailedInstances Error: " + e.ToString() });
            }
            ExportContext.currentIndentation--;
            try
            {
                // Runs whether or not the retry loop threw.
                ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"Try AddMeshTempsToWelmeTor" });
                AddMeshTempsToWelmeTor();
            }
            catch (Exception e)
            {
                ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"TryAddingAllFailedInstances AddMeshTemps Error: " + e.ToString() });
            }
            ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"Failed instance list size: " + failedElementIdList.Count });
            return failedElementIdList;
        }

        public Mesh GetMeshForSymbolDefinitionBeingCreated()
        {
            // The null-conditional returns null when only the sentinel is on the stack.
            return _symbolCreationInfoStack.Peek()?.Mesh;
        }

        /// <summary>
        /// An open frame overrides _CurrentSymbolIdentifier; the result is true when the chosen
        /// identifier is not SymbolIdentifier.Empty.
        /// </summary>
        public bool GetCurrentSymbolIdentifier(out SymbolIdentifier identifier)
        {
            identifier = _CurrentSymbolIdentifier;
            SymbolCreationInfo symbolCreationInfo = _symbolCreationInfoStack.Peek();
            if (symbolCreationInfo != null) { identifier = symbolCreationInfo.Definition.SymbolIdentifier; }
            return identifier != SymbolIdentifier.Empty;
        }

        public bool IsSymbolDefined(SymbolIdentifier identifier)
        {
            return _symbolDefinitionTable.ContainsKey(identifier);
        }

        public bool IsSymbolMeshDefined(SymbolIdentifier identifier)
        {
            // Requires at least one stored mesh, not just a key.
            bool isMeshDefined = _symbolMeshTable.ContainsKey(identifier) && _symbolMeshTable[identifier].Count > 0;
            if (isMeshDefined) { ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"[IsSymbolMeshDefined][{identifier.SymbolId}] _symbolMeshTable [Count:{_symbolMeshTable[identifier].Count}]" }); }
            return isMeshDefined;
        }
        /// <summary>
        /// True when a definition frame is open, meaning the top of the stack is not the sentinel.
        /// </summary>
        public bool CheckWhetherInstanceIsNested()
        {
            SymbolCreationInfo symbolCreationInfo = _symbolCreationInfoStack.Peek();
            return symbolCreationInfo != null;
        }

        public ElementId GetNestedInstanceSymbolId()
        {
            if(!CheckWhetherInstanceIsNested()) { return ElementId.InvalidElementId; }
            SymbolCreationInfo symbolCreationInfo = _symbolCreationInfoStack.Peek();
            return symbolCreationInfo.Definition.SymbolId;
        }

        public bool IgnoreNextEndSymbolDefinition(SymbolIdentifier symbolId)
        {
            // A symbol with no entry gives false.
            bool isSet = _SymbolIdToInstanceDefinedState.TryGetValue(symbolId, out bool isDefined);
            return isSet && isDefined;
        }

        /// <summary>
        /// Returns false when there is no current symbol; otherwise it returns that symbol's
        /// defined-state flag.
        /// </summary>
        public bool SkipGeometryProcessing()
        {
            bool stateSet = GetCurrentSymbolIdentifier(out SymbolIdentifier currentSymbolId);
            if (!stateSet)
            {
                ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"[SkipGeometryProcessing][CurrentSymbolId:{currentSymbolId.SymbolId}][State:{stateSet}]" });
                return false;
            }
            bool returnState = IgnoreNextEndSymbolDefinition(currentSymbolId);
            ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"[SkipGeometryProcessing][CurrentSymbolId:{currentSymbolId.SymbolId}][State:{returnState}]" }); 
            return returnState;
        }

        /// <summary>
        /// Returns false when the symbol is not stored or when only the base material set exists,
        /// which means no tracking is open; otherwise it uses the innermost set's materials.
        /// </summary>
        public bool CreateSymbolInstance(SymbolIdentifier identifier, Autodesk.Revit.DB.Transform transform, ElementId elementId)
        {
            if (!_symbolDefinitionTable.TryGetValue(identifier, out SymbolDefinition symbol))
            {
                return false;
            }
            if (MaterialIndexes.Count <= 1)
            {
                ExportContext.LogWriter(ExportContext.currentIndentation, new string[] { $"[CreateSymbolInstance][Error][{identifier}] Caller function: MaterialIndexes count is 1 or less" });
                return false;
            }
            return CreateSymbolInstance(symbol, transform, elementId, MaterialIndexes[0].MaterialIds);
        }

        private bool CreateSymbolInstance(SymbolDefinition symbol, Autodesk.Revit.DB.Transform transform, ElementId elementId, List<int> materialIds = null)
        {
            bool returnState = true;
            // With a frame open, the symbol is only recorded as a nested symbol of that definition
            // with its relative transform; it becomes real instances when the outer definition is
            // instantiated, through the loop at the end of this method.
            SymbolCreationInfo symbolCreationInfo = _symbolCreationInfoStack.Peek();
            SymbolIdentifier identifier = symbol.SymbolIdentifier;

            ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier.SymbolId}] _symbolCreationInfoStack.Count = {_symbolCreationInfoStack.Count}" });

            if (symbolCreationInfo != null)
            {
                ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier.SymbolId}] symbolCreationInfo is not null. Adding as NestedSymbolDefiniton and returning true" });
                symbolCreationInfo.Definition.NestedSymbols.Add(new NestedSymbolDefinition(transform, symbol));
                return true;
            }

            ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier}] Checking for materialId valid" });

            // With no materials given, the definition's own list is used as a copy.
            if (materialIds == null || materialIds.Count == 0)
            {
                if (symbol.MaterialIds != null && symbol.MaterialIds.Count > 0)
                {
                    materialIds = new List<int>(symbol.MaterialIds);
                }
            }

            ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier.SymbolId}] Checking for materialId validated" });

            // If any of these checks fails, no mesh instance is made here, nested symbols are
            // still expanded, and the method returns true.
            if (materialIds != null && materialIds.Count > 0 && _symbolMeshTable.TryGetValue(identifier, out List<Mesh> meshList) && meshList.Count > 0 && _symbolMaterialTable.TryGetValue(identifier, out List<SymbolInstanceMaterials> materialLists) && materialLists.Count > 0)
            {
                ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier}] Try to get matching mat from symbolMat [Count:{materialLists.Count}]" });

                int meshIndex = -1;
                // Finds the first stored variant with the same ids in the same order; [3, 8] does
                // not match [8, 3].
                for (int i = 0; i < materialLists.Count; i++)
                {
                    if (materialLists[i].MaterialIds.SequenceEqual(materialIds))
                    {
                        ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier}] SequenceFound at index ", i + "" });
                        meshIndex = i;
                        break;
                    }
                }

                // The mesh at the same index as the matching material set is reused and queued as
                // an existing mesh, then flushed at once.
                if (meshIndex >= 0 && meshList.Count > meshIndex)
                {
                    Mesh mesh = meshList[meshIndex];
                    if (MeshIndexes.TryGetValue(mesh, out int savedMeshIndex))
                    {
                        ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier}] Creating instance from found Mesh [Index:", savedMeshIndex + "", "/Guid:", mesh.MeshId + "", "]" });
                        MeshTempList.Add(new MeshTemp { MeshIndex = savedMeshIndex, Mesh = mesh, Transform = transform, ElementId = elementId, IsNewMesh = false });
                    }
                    else
                    {
                        ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier}] Unable to find MeshIndex for [Guid:", mesh.MeshId + "", "]" });
                        return false;
                    }
                    AddMeshTempsToWelmeTor();
                }
                else if (meshList.Count > 0 && symbol.MaterialIds.Count == materialIds.Count) //Potentially rectify errors by duplicating meshes
                {
                    ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstance][{identifier}] Creating new mesh by duplicating original mesh" });

                    Mesh newMesh = new Mesh();
                    newMesh = meshList[0].ShallowCopy();
                    // Gives the copy an instance list of its own, so that it starts with no
                    // instances.
                    newMesh.Instances = new List<MeshInstance>(); //Empty instances, to allow valid instances to be added later
                    newMesh.MeshId = Sha1Short.GetMeshHashedGuid(ExportContext.ProjectGuid, $"{identifier}", $"{_exportSettings.ExportFile.Meshes.Count}");

                    // Remapped keys are written into a new dictionary instead of the first mesh's
                    // map.
                    newMesh.FacesByMaterial = new Dictionary<int, List<Face>>();
                    foreach (KeyValuePair<int, List<Face>> pair in meshList[0].FacesByMaterial)
                    {
                        try
                        {

                            // A key that is not in the definition's list gives -1, and the indexer
                            // throws; the catch returns false before anything is registered.
                            int matIndex = symbol.MaterialIds.IndexOf(pair.Key);
                            newMesh.FacesByMaterial[materialIds[matIndex]] = pair.Value;
                        }
                        catch
                        {
                            ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstace][{identifier}] Unable to create duplicate mesh. FacesByMaterial Key: " + pair.Key });
                            return false;
                        }
                    }

                    //Add mesh index data
                    if (!_symbolMaterialTable.ContainsKey(identifier)) { _symbolMaterialTable[identifier] = new List<SymbolInstanceMaterials>(); }
                    // Material set and mesh are appended together, so a later instance with the
                    // same materials can reuse this copy through the matching branch.
                    _symbolMaterialTable[identifier].Add(new SymbolInstanceMaterials(materialIds));

                    if (!_symbolMeshTable.ContainsKey(identifier)) { _symbolMeshTable[identifier] = new List<Mesh>(); }
                    _symbolMeshTable[identifier].Add(newMesh);

                    // Same ordering as in EndSymbolDefinition: the index is taken before the mesh
                    // is added to ExportFile.Meshes.
                    int newMeshIndex = _exportSettings.ExportFile.Meshes.Count;
                    MeshIndexes[newMesh] = newMeshIndex;
                    ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstace][{identifier}] (Special) Mesh index [{MeshIndexes[newMesh]}] created" });

                    _exportSettings.ExportFile.Meshes.Add(newMesh);

                    _exportSettings.ExportingForm.AddMesh();

                    MeshTempList.Add(new MeshTemp { MeshIndex = newMeshIndex, Mesh = newMesh, Transform = transform, ElementId = elementId, IsNewMesh = true });
                    AddMeshTempsToWelmeTor();
                }
                else
                {
                    // No matching variant and a different material count: the result is false, but
                    // nested symbols below are still expanded.
                    ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstace][Error][{identifier}] Should not be coming in here" });
                    returnState = false;
                }
            }

            if (symbol.NestedSymbols.Count > 0) ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstace][{identifier}] NestedSymbol factoring [Count:{symbol.NestedSymbols.Count}]" });
            ExportContext.currentIndentation++;
            // Each nested symbol is placed with the parent transform multiplied by its relative
            // transform and uses its own materials; the recursive results do not change
            // returnState.
            foreach (NestedSymbolDefinition nestedDef in symbol.NestedSymbols)
            {
                ExportContext.LogWriter(ExportContext.currentIndentation + 2, new string[] { $"[CreateSymbolInstace][{identifier}] Adding NestedSymbol for [SymbolId:{nestedDef.Symbol.SymbolId}]" });
                CreateSymbolInstance(nestedDef.Symbol, transform.Multiply(nestedDef.Transform), elementId, nestedDef.Symbol.MaterialIds);
            }
            ExportContext.currentIndentation--;

            return returnState;
        }

        /// <summary>
        /// Logging happens only for calls that pass true; the queue is cleared in every case.
        /// </summary>
        public void ClearMeshTemps(bool fromElementEnd = false)
        {
            if(fromElementEnd && MeshTempList.Count > 0)
            {
                ExportContext.LogWriter(1, new string[] { $"Clearing ", MeshTempList.Count + "", " MeshTemps" });
                foreach (MeshTemp temp in MeshTempList)
                {
                    ExportContext.LogWriter(2, new string[] { $"[MeshIndex:", temp.MeshIndex + "", "/InstanceIndex:", temp.Mesh.Instances.Count + "", "/ElementId:", temp.ElementId + "", "]" });
                }
            }
            MeshTempList.Clear();
        }

        public void AddMeshTempsToWelmeTor()
        {
            // Writes each queued instance to its mesh, then empties the queue.
            foreach (MeshTemp tempMesh in MeshTempList)
            {
                AddNewMeshInstance(tempMesh);
            }
            ClearMeshTemps();
        }

        private void AddNewMeshInstance(MeshTemp temp)
        {
            // Instances.Count before the Add is the index the new instance receives; with 2
            // existing instances the layer entry gets index 2.
            _layerFinder.AddLayer(temp.Mesh.Category, temp.Mesh.ProjectId, temp.MeshIndex, temp.Mesh.Instances.Count);//Set which id will be in layer with mesh index and instance index.
            temp.Mesh.Instances.Add(new MeshInstance(temp.ElementId.IntegerValue, temp.Transform.ToTransform()));
            ExportContext.LogWriter(2, new string[] { $"[AddNewMeshInstance] Mesh instance created for [ElementId:", temp.ElementId.IntegerValue + "", "/MeshIndex:", temp.MeshIndex + "", "/InstanceIndex:", (temp.Mesh.Instances.Count - 1) + "", "]" });
            _exportSettings.ExportingForm.AddInstance();
        }

        /// <summary>
        /// Frame for a definition being built; Mesh starts empty and is filled by callers through
        /// GetMeshForSymbolDefinitionBeingCreated.
        /// </summary>
        class SymbolCreationInfo
        {
            public SymbolCreationInfo(SymbolDefinition definition, Autodesk.Revit.DB.Transform transform)
            {
                Definition = definition;
                Transform = transform;
            }

            public readonly SymbolDefinition Definition;
            public readonly Autodesk.Revit.DB.Transform Transform;

            public readonly Mesh Mesh = new Mesh();
        }

        /// <summary>
        /// Parked instance; its materials are copied into its own list, and a null or empty input
        /// leaves that list empty.
        /// </summary>
        class SymbolFailedInstance
        {
            public SymbolFailedInstance(Guid projectId, ElementId elementId, Autodesk.Revit.DB.Transform transform, List<int> materialIds = null)
            {
                ProjectId = projectId;
                ElementId = elementId;
                Transform = transform;
                if (materialIds != null && materialIds.Count > 0) { MaterialIds.AddRange(materialIds); }
            }

            public readonly ElementId ElementId;
            public readonly Guid ProjectId;
            public readonly Autodesk.Revit.DB.Transform Transform;
            public readonly List<int> MaterialIds = new List<int>();
        }

    }
}
