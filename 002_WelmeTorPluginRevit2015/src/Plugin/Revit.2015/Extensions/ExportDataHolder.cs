/*
 * Keeps all export state in static fields: maps from Revit ElementIds and Guids to the meshes,
 * instances, materials, elements and BIM data gathered during an export, plus live-link queues of
 * ids to create, update or delete. InitializeResources opens a PipeTransport on ExportDirectory,
 * which must be set first. WriteDataToResources then pushes snapshot lists from the Get*AsList
 * methods through it. The Clear methods reset groups of maps between exports, while AddBimData,
 * RemoveBimData and RemoveMeshInstance keep the maps and queues in step. The gating methods decide
 * per element whether work is needed during a live-link update.
 */
#region Namespaces
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using WelmeTor.BIM;
using WelmeTor.FileStream;
#endregion

namespace WelmeTor.Plugin.Revit
{
    internal class ExportDataHolder
    {
        #region Properties

        /// <summary>
        /// Null until InitializeResources runs, and WriteDataToResources dereferences it without a
        /// check.
        /// </summary>
        public static PipeTransport? Pipe;

        /// <summary>
        /// Each Get*AsList call builds a new list from the map values, so changing the list leaves
        /// the map untouched.
        /// </summary>
        public static List<WelmeTor.FileStream.Material> GetMaterialsAsList() => _MaterialIdToMaterialMap.Values.ToList();

        public static List<TriangleMesh> GetMeshesAsList() => _MeshIdToMeshMap.Values.ToList();

        public static List<TriangleMeshInstance> GetMeshInstancesAsList() => _InstanceGuidToInstanceMap.Values.ToList();

        public static List<WelmeTor.BIM.Element> GetElementsAsList() => _ElementIdToElementDataMap.Values.ToList();

        /// <summary>
        /// Plain BIM data comes first and collections follow; AddBimData splits the two maps by
        /// BimDataType.
        /// </summary>
        public static List<BimData> GetBimDataAsList()
        {
            List<WelmeTor.BIM.BimData> bimDataCollection = _BimDataIdToBimDataMap.Values.ToList();
            List<WelmeTor.BIM.BimData> collectionList = _CollectionIdToCollectionMap.Values.ToList();
            bimDataCollection.AddRange(collectionList);
            return bimDataCollection;
        }

       #endregion

        #region Setup Export Environment
        public static void InitializeResources()
        {
            // The previous transport is closed and disposed before it is replaced, so
            // re-initializing does not leave an earlier server open.
            if(Pipe != null)
            {
                Pipe.CloseServer();
                Pipe.Dispose();
            }

            // Path.Combine with one argument returns it unchanged; a null ExportDirectory throws
            // here.
            string projectFilePath = Path.Combine(ExportDirectory.FullName);
            Pipe = new PipeTransport(projectFilePath, null);
        }

        public static void WriteDataToResources()
        {
            List<WelmeTor.FileStream.TriangleMesh> meshes = GetMeshesAsList();
            List<TriangleMeshInstance> meshInstances = GetMeshInstancesAsList();
            List<WelmeTor.FileStream.Material> materials = GetMaterialsAsList();
            List<BIM.Element> elements = GetElementsAsList();
            List<BIM.BimData> bimDataCollection = GetBimDataAsList();

            // Lists go out in a fixed order: meshes, instances, materials, elements, then BIM data
            // and collections together.
            Pipe.AddOrUpdate(meshes);
            Pipe.AddOrUpdate(meshInstances);
            Pipe.AddOrUpdate(materials);
            Pipe.AddOrUpdate(elements);
            Pipe.AddOrUpdate(bimDataCollection);
        }
        #endregion

        #region Clear Data

        public static void ClearAllGuidData()
        {
            // Besides the id relation maps, this also clears the material, element, BIM data type,
            // collection and transaction data. The mesh, instance and plain BIM data maps are left
            // to ClearAllMeshData.
            WelmeTor.Plugin.Revit.ExportDataHolder.ProjectGuid = Guid.Empty;
            WelmeTor.Plugin.Revit.ExportDataHolder._ElementRelationIdToElementId.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._SymbolIdToMeshGuidsMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._ElementIdToSymbolIdMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._SymbolIdToElementIds.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._ElementIdToMeshIdMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._ElementIdToInstanceGuidMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._ElementIdToBimDataIdMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._InstanceGuidToMeshGuidMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._MaterialGuidMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._MaterialIdToMaterialMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder.ElementIdToDocumentGuid.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._ElementIdToElementDataMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._ElementIdToBimDataTypeMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._ElementIdToDecalMaterialId.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._CollectionIdToCollectionMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._MeshIdToElementIdMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._TransactionList.Clear();
        }

        public static void ClearAllMeshData()
        {
            // DocumentToDocumentGuid is cleared here, while ElementIdToDocumentGuid is cleared by
            // ClearAllGuidData, so calling only one of the two leaves the other map filled.
            WelmeTor.Plugin.Revit.ExportDataHolder._MeshIdToMeshMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._InstanceGuidToInstanceMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder.DocumentToDocumentGuid.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._BimDataIdToBimDataMap.Clear();
        }

        public static void ClearAllMaterialData()
        {
            // _MaterialIdToMaterialMap is also cleared by ClearAllGuidData; _MaterialsToBeExported
            // is emptied only here.
            WelmeTor.Plugin.Revit.ExportDataHolder._MaterialIdToMaterialMap.Clear();
            WelmeTor.Plugin.Revit.ExportDataHolder._MaterialsToBeExported.Clear();
        }

        public static void ClearAllData()
        {
            // ExportDirectory is null afterwards, so it must be set again before
            // InitializeResources. ViewChange, CurrentMaterialId, DefaultMaterialId, TwoSidedFace,
            // Pipe and _MaterialsToBeExported keep their values.
            WelmeTor.Plugin.Revit.ExportDataHolder.ExportDirectory = null;
            WelmeTor.Plugin.Revit.ExportDataHolder.View = null;
            WelmeTor.Plugin.Revit.ExportDataHolder.SectionBoxUpdate = false;
            WelmeTor.Plugin.Revit.ExportDataHolder.IsLiveLink = false;
            WelmeTor.Plugin.Revit.ExportDataHolder.ClearAllGuidData();
            WelmeTor.Plugin.Revit.ExportDataHolder.ClearAllMeshData();
            WelmeTor.Plugin.Revit.ExportDataHolder.LiveLinkUpdater.ClearAllData();
        }

        #endregion

        #region Bim Data Map

        #region Guid Map

        public static readonly Dictionary<ElementId, Guid> _MaterialGuidMap = new Dictionary<ElementId, Guid>();

        public static readonly List<Autodesk.Revit.DB.Material> _MaterialsToBeExported = new List<Autodesk.Revit.DB.Material>();

        /// <summary>
        /// Element to symbol id; _SymbolIdToElementIds holds the reverse, one symbol to many
        /// elements.
        /// </summary>
        public static readonly Dictionary<ElementId, ElementId> _ElementIdToSymbolIdMap = new Dictionary<ElementId, ElementId>();

        public static readonly Dictionary<ElementId, List<ElementId>> _SymbolIdToElementIds = new Dictionary<ElementId, List<ElementId>>();

        public static readonly Dictionary<ElementId, List<Guid>> _SymbolIdToMeshGuidsMap = new Dictionary<ElementId, List<Guid>>();

        /// <summary>
        /// Reverse of _ElementIdToMeshIdMap: an element may own several mesh Guids, and each mesh
        /// Guid leads back to one element.
        /// </summary>
        public static readonly Dictionary<Guid, ElementId> _MeshIdToElementIdMap = new Dictionary<Guid, ElementId>();

        public static readonly Dictionary<ElementId, List<Guid>> _ElementIdToMeshIdMap = new Dictionary<ElementId, List<Guid>>();

        public static readonly Dictionary<ElementId, List<Guid>> _ElementIdToInstanceGuidMap = new Dictionary<ElementId, List<Guid>>();

        public static readonly Dictionary<ElementId, List<Guid>> _ElementIdToBimDataIdMap = new Dictionary<ElementId, List<Guid>>();

        public static readonly Dictionary<ElementId, ElementId> _ElementIdToDecalMaterialId = new Dictionary<ElementId, ElementId>();

        /// <summary>
        /// Instance Guid to the mesh Guid it places; RemoveMeshInstance drops this entry together
        /// with the instance.
        /// </summary>
        public static readonly Dictionary<Guid, Guid> _InstanceGuidToMeshGuidMap = new Dictionary<Guid, Guid>();

        public static readonly Dictionary<ElementId, List<ElementId>> _ElementRelationIdToElementId = new Dictionary<ElementId, List<ElementId>>();

        #endregion

        #region Primitive Map

        public static readonly Dictionary<Guid, WelmeTor.FileStream.Material> _MaterialIdToMaterialMap = new Dictionary<Guid, WelmeTor.FileStream.Material>();

        public static readonly Dictionary<Guid, TriangleMesh> _MeshIdToMeshMap = new Dictionary<Guid, TriangleMesh>();

        public static readonly Dictionary<Guid, TriangleMeshInstance> _InstanceGuidToInstanceMap = new Dictionary<Guid, TriangleMeshInstance>();

        /// <summary>
        /// DocumentUtility.FindElement fills this with the Guid of the host or linked document the
        /// element was found in, but only when that document is in DocumentToDocumentGuid. Because
        /// the key is the ElementId alone, a later lookup of the same id in another document
        /// overwrites the earlier value.
        /// </summary>
        public static readonly Dictionary<ElementId, Guid> ElementIdToDocumentGuid = new Dictionary<ElementId, Guid>();

        public static readonly Dictionary<Document, Guid> DocumentToDocumentGuid = new Dictionary<Document, Guid>();
        


        #endregion

        #region Serializable Map

        public static readonly Dictionary<ElementId, WelmeTor.BIM.Element> _ElementIdToElementDataMap = new Dictionary<ElementId, WelmeTor.BIM.Element>();

        /// <summary>
        /// Every BimDataType recorded for an element by AddBimDataInfo, duplicates included;
        /// IsElementIdConsideredBimDataOnly reads it.
        /// </summary>
        public static readonly Dictionary<ElementId, List<BimDataType>> _ElementIdToBimDataTypeMap = new Dictionary<ElementId, List<BimDataType>>();

        /// <summary>
        /// Collections and other BIM data sit in separate maps, so RemoveBimData removes each id
        /// from both.
        /// </summary>
        public static readonly Dictionary<Guid, BimData> _CollectionIdToCollectionMap = new Dictionary<Guid, BimData>();

        public static readonly Dictionary<Guid, BimData> _BimDataIdToBimDataMap = new Dictionary<Guid, BimData>();

        #endregion

        #endregion

        public static List<Transaction> _TransactionList = new List<Transaction>();

        public static Autodesk.Revit.DB.View3D View = null;

        public static bool IsLiveLink = false;

        public static bool ViewChange = false;

        public static bool SectionBoxUpdate = false;

        public static DirectoryInfo ExportDirectory = null;

        public static Guid ProjectGuid = Guid.Empty;

        public static ElementId CurrentMaterialId = ElementId.InvalidElementId;

        public static ElementId DefaultMaterialId = ElementId.InvalidElementId;

        public static bool TwoSidedFace = false;

        #region LiveLink Data Holder

        public static class LiveLinkUpdater
        {
            /// <summary>
            /// No method in this class takes this lock, so these methods do not synchronize the
            /// lists below.
            /// </summary>
            public static readonly object Mutex = new object();

            #region LiveLink ElementId Menus

            public static readonly List<ElementId> ElementIdCreateList = new List<ElementId>();

            public static readonly List<ElementId> ElementIdUpdateList = new List<ElementId>();

            public static readonly List<ElementId> ElementIdDeleteList = new List<ElementId>();

            public static readonly List<ElementId> ElementIdBimDataCreateList = new List<ElementId>();

            public static readonly List<ElementId> ElementIdBimDataUpdateList = new List<ElementId>();

            #endregion

            #region LiveLink Object Guid Menus

            public static readonly List<WelmeTor.FileStream.Material> MaterialUpdateList = new List<WelmeTor.FileStream.Material>();

            public static readonly List<Guid> MeshInstanceCreateList = new List<Guid>();

            public static readonly List<Guid> MeshInstanceUpdateList = new List<Guid>();

            public static readonly List<Guid> MeshInstanceDeleteList = new List<Guid>();

            public static readonly List<Guid> BimDataCreateList = new List<Guid>();

            public static readonly List<Guid> BimDataUpdateList = new List<Guid>();

            public static readonly List<Guid> BimDataDeleteList = new List<Guid>();

            #region LiveLink Sending Data

            public static readonly List<WelmeTor.FileStream.Batch> BatchList = new List<WelmeTor.FileStream.Batch>();

            public static int UpdateCounter = 0;

            public static bool IsUpdateInProgress = false;

            public static bool IsCurrentLoopGeometryExport = false;

            #endregion

            #endregion

            /// <summary>
            /// Only the five element id queues are emptied; the Guid queues, material list, counter
            /// and flags are left for ClearAllData.
            /// </summary>
            public static void ClearElementIdLists()
            {
                ExportDataHolder.LiveLinkUpdater.ElementIdCreateList.Clear();
                ExportDataHolder.LiveLinkUpdater.ElementIdUpdateList.Clear();
                ExportDataHolder.LiveLinkUpdater.ElementIdDeleteList.Clear();
                ExportDataHolder.LiveLinkUpdater.ElementIdBimDataCreateList.Clear();
                ExportDataHolder.LiveLinkUpdater.ElementIdBimDataUpdateList.Clear();
            }

            /// <summary>
            /// BatchList and IsCurrentLoopGeometryExport are not reset here.
            /// </summary>
            public static void ClearAllData()
            {
                ExportDataHolder.LiveLinkUpdater.ClearElementIdLists();
                ExportDataHolder.LiveLinkUpdater.MaterialUpdateList.Clear();
                ExportDataHolder.LiveLinkUpdater.MeshInstanceCreateList.Clear();
                ExportDataHolder.LiveLinkUpdater.MeshInstanceUpdateList.Clear();
                ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.Clear();
                ExportDataHolder.LiveLinkUpdater.BimDataCreateList.Clear();
                ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.Clear();
                ExportDataHolder.LiveLinkUpdater.BimDataDeleteList.Clear();
                ExportDataHolder.LiveLinkUpdater.UpdateCounter = 0;
                ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress = false;
            }

            public static void RemoveBimData(ElementId elementId)
            {
                WelmeTor.BIM.Element element;
                // The element record leaves the map only when its Id is not already queued for
                // deletion, so that Id is queued at most once.
                if (ExportDataHolder._ElementIdToElementDataMap.TryGetValue(elementId, out element) && !ExportDataHolder.LiveLinkUpdater.BimDataDeleteList.Contains(element.Id))
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataDeleteList.Add(element.Id);
                    ExportDataHolder._ElementIdToElementDataMap.Remove(elementId);
                }
                List<Guid> bimDataIdCollection;
                if (!ExportDataHolder._ElementIdToBimDataIdMap.TryGetValue(elementId, out bimDataIdCollection))
                    return;
                
                ExportDataHolder._ElementIdToBimDataIdMap.Remove(elementId);
                // Each id is queued for deletion once and removed from both the plain and the
                // collection map, since it may be either type. Its pending create or update is
                // cancelled, so the same id is not also sent as created or updated.
                foreach (Guid bimDataId in bimDataIdCollection)
                {
                    if (!ExportDataHolder.LiveLinkUpdater.BimDataDeleteList.Contains(bimDataId))
                        ExportDataHolder.LiveLinkUpdater.BimDataDeleteList.Add(bimDataId);
                    ExportDataHolder._BimDataIdToBimDataMap.Remove(bimDataId);
                    ExportDataHolder._CollectionIdToCollectionMap.Remove(bimDataId);
                    ExportDataHolder.LiveLinkUpdater.BimDataCreateList.Remove(bimDataId);
                    ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.Remove(bimDataId);
                }
            }

            public static void RemoveMeshInstance(Guid instanceId, ElementId elementId)
            {
                // The instance and its mesh link are removed, any pending create or update is
                // cancelled, and exactly one delete is queued.
                ExportDataHolder._InstanceGuidToMeshGuidMap.Remove(instanceId);
                ExportDataHolder._InstanceGuidToInstanceMap.Remove(instanceId);
                ExportDataHolder.LiveLinkUpdater.MeshInstanceCreateList.Remove(instanceId);
                ExportDataHolder.LiveLinkUpdater.MeshInstanceUpdateList.Remove(instanceId);
                if (!ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.Contains(instanceId))
                    ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.Add(instanceId);
            }

            /// <summary>
            /// Each of these four checks is a linear Contains over a single queue.
            /// </summary>
            public static bool IsElementIdInElementCreate(ElementId elementId) => ExportDataHolder.LiveLinkUpdater.ElementIdCreateList.Contains(elementId);

            public static bool IsElementIdInElementUpdate(ElementId elementId) => ExportDataHolder.LiveLinkUpdater.ElementIdUpdateList.Contains(elementId);

            public static bool IsElementIdInBimDataCreate(ElementId elementId) => ExportDataHolder.LiveLinkUpdater.ElementIdBimDataCreateList.Contains(elementId);

            public static bool IsElementIdInBimDataUpdate(ElementId elementId) => ExportDataHolder.LiveLinkUpdater.ElementIdBimDataUpdateList.Contains(elementId);

        }

        #endregion

        #region BIM Data Map Methods

        public static void AddBimData(BimData bimData, ElementId elementId)
        {
            // The data is stored and its type recorded for the element, then its Guid is added to
            // the element's list unless already present.
            AddBimData(bimData);
            AddBimDataInfo(elementId, bimData.Type);
            if(!_ElementIdToBimDataIdMap.ContainsKey(elementId))
            {
                _ElementIdToBimDataIdMap.Add(elementId, new List<Guid>());
            }
            if(!_ElementIdToBimDataIdMap[elementId].Contains(bimData.Id))
                _ElementIdToBimDataIdMap[elementId].Add(bimData.Id);

            // During an update, re-adding an id that RemoveBimData queued earlier takes it back
            // off the delete queue, so it is kept rather than deleted.
            if(LiveLinkUpdater.IsUpdateInProgress)
                LiveLinkUpdater.BimDataDeleteList.Remove(bimData.Id);
        }

        public static void AddBimData(BimData bimData)
        {
            if(_BimDataIdToBimDataMap.ContainsKey(bimData.Id) || _CollectionIdToCollectionMap.ContainsKey(bimData.Id))
            {
                BimData curCollection = bimData.Type == BimDataType.Collection ? _CollectionIdToCollectionMap[bimData.Id] : _BimDataIdToBimDataMap[bimData.Id];
            }
            // The indexer overwrites any entry with the same Id instead of throwing as Add would.
            if(bimData.Type == BimDataType.Collection)
                _CollectionIdToCollectionMap[bimData.Id] = bimData;
            else
                _BimDataIdToBimDataMap[bimData.Id] = bimData;
        }

        public static void AddBimDataInfo(ElementId elementId, BimDataType type)
        {
            if(!_ElementIdToBimDataTypeMap.ContainsKey(elementId))
            {
                _ElementIdToBimDataTypeMap[elementId] = new List<BimDataType>();
            }
            // There is no duplicate check, so adding Element twice for one id stores [Element,
            // Element].
            _ElementIdToBimDataTypeMap[elementId].Add(type);
        }

        public static bool AllowProcessingForElementId(ElementId elementId)
        {
            // Outside a live-link update every element is processed.
            if (!LiveLinkUpdater.IsUpdateInProgress)
                return true;
            
            bool elementIdCreate = LiveLinkUpdater.IsElementIdInElementCreate(elementId);
            bool elementIdUpdate = LiveLinkUpdater.IsElementIdInElementUpdate(elementId);
            bool bimCreate = LiveLinkUpdater.IsElementIdInBimDataCreate(elementId);
            bool bimUpdate = LiveLinkUpdater.IsElementIdInBimDataUpdate(elementId);
            // During an update, presence in any one of the four element queues is enough; an id
            // found only in ElementIdBimDataUpdateList still returns true.
            return elementIdCreate || elementIdUpdate || bimCreate || bimUpdate;
        }

        public static bool DoesElementIdOnlyRequirePropertyProcessing(ElementId elementId)
        {
            if (!LiveLinkUpdater.IsUpdateInProgress)
                return false;
            // A geometry export loop never takes the property-only path.
            if (LiveLinkUpdater.IsCurrentLoopGeometryExport)
                return false;
            bool bimCreate = LiveLinkUpdater.IsElementIdInBimDataCreate(elementId);
            bool bimUpdate = LiveLinkUpdater.IsElementIdInBimDataUpdate(elementId);
            bool elementIdCreate = LiveLinkUpdater.IsElementIdInElementCreate(elementId);
            bool elementIdUpdate = LiveLinkUpdater.IsElementIdInElementUpdate(elementId);
            // Being in ElementIdBimDataUpdateList alone gives true; being in both that list and
            // ElementIdUpdateList gives false.
            return (bimCreate || bimUpdate) && !(elementIdCreate || elementIdUpdate);
        }

        public static bool IsElementIdConsideredBimDataOnly(ElementId elementId)
        {
            List<BimDataType> bimDataTypes;
            if (!_ElementIdToBimDataTypeMap.TryGetValue(elementId, out bimDataTypes))
                return false;
            // In a geometry loop any non-empty list gives true. Otherwise a list holding Element
            // gives false: [Element] yields false and [Collection] yields true.
            return !(!LiveLinkUpdater.IsCurrentLoopGeometryExport && bimDataTypes.Contains(BimDataType.Element)) && bimDataTypes.Count != 0;
        }

        #endregion

    }
}
