/*
 * Revit dynamic updater that keeps the live link in step with model edits while
 * Link.LiveLinkActive is set. RunChecker sorts each change set's added, modified and deleted ids
 * into CurrentSession, separating geometry changes from property-only changes. It then calls
 * RunUpdate. RunUpdate drops cached data for deleted ids and uses RunSupplementalChecks to discard
 * stale mesh caches and pull in elements that share a symbol, mesh or relation. It queues the ids
 * on the shared live-link lists under a lock and re-exports the stored view. GetBatchesAndCleanUp
 * later turns the accumulated mesh, material and BIM data lists into Batch records and empties the
 * static ExportDataHolder caches that all these methods share.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeTor.BIM;
using WelmeTor.FileStream;
using WelmeTor.Plugin.Revit.Command;
using WelmeTor.Plugin.Revit.Exporter;
using WelmeTor.Plugin.Revit.Utility;
using View = Autodesk.Revit.DB.View;
using Material = Autodesk.Revit.DB.Material;
using Element = Autodesk.Revit.DB.Element;

namespace WelmeTor.Plugin.Revit.Extension
{
    internal class WelmeTorUpdater : IUpdater
    {
        private readonly AddInId m_appId;
        /// <summary>
        /// Revit identifies the updater by this id, built from the add-in id plus a fixed GUID and
        /// returned by GetUpdaterId.
        /// </summary>
        private readonly UpdaterId m_updaterId;

        /// <summary>
        /// True from just before the export in RunUpdate until RunUpdate finishes or its export
        /// fails.
        /// </summary>
        public bool currentlyExporting = false;

        public bool SectionBoxChange = false;

        /// <summary>
        /// CurrentSession holds one change set and is cleared at the start of every RunChecker.
        /// TransactionHistory absorbs each finished session at the end of a successful RunUpdate.
        /// </summary>
        public readonly Transaction TransactionHistory = new Transaction();
        public readonly Transaction CurrentSession = new Transaction();

        public WelmeTorUpdater(AddInId id)
        {
            m_appId = id;
            m_updaterId = new UpdaterId(m_appId, new Guid("e78f34aa-1d00-493f-8ebe-2c36c9e49cbd"));
            currentlyExporting = false;
        }

        /// <summary>
        /// Revit calls this for every triggering change; without an active live link the change is
        /// ignored and nothing is queued.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            if (Link.LiveLinkActive)
                RunChecker(data);
        }

        public void RunChecker(UpdaterData data)
        {
            ExportDataHolder.LiveLinkUpdater.UpdateCounter++;

            var doc = data.GetDocument();

            var revitAddedList = data.GetAddedElementIds();
            var revitModifiedList = data.GetModifiedElementIds();
            var revitDeletedList = data.GetDeletedElementIds();

            CurrentSession.ClearAllLists();

            if (revitAddedList.Count > 0)
            {
                foreach (var elementId in revitAddedList)
                {
                    // Goes to AddedList (full re-export) if geometry changed or the element is not
                    // treated as BIM-data-only. Example: a parameter edit with no geometry change
                    // on an element that IsElementIdConsideredBimDataOnly accepts goes to
                    // AddedPropertyList instead.
                    var geoChanged = data.IsChangeTriggered(elementId, Element.GetChangeTypeGeometry());
                    var isBimDataOnly = ExportDataHolder.IsElementIdConsideredBimDataOnly(elementId);
                    if (geoChanged || !isBimDataOnly)
                    {
                        CurrentSession.AddedList.Add(elementId);
                        continue;
                    }

                    CurrentSession.AddedPropertyList.Add(elementId);
                }
            }

            if (revitModifiedList.Count > 0)
            {
                foreach (var elementId in revitModifiedList)
                {
                    // Same classification as for added ids, into ModifiedList or
                    // ModifiedPropertyList.
                    var geoChanged = data.IsChangeTriggered(elementId, Element.GetChangeTypeGeometry());
                    var isBimDataOnly = ExportDataHolder.IsElementIdConsideredBimDataOnly(elementId);
                    if (geoChanged || !isBimDataOnly)
                    {
                        CurrentSession.ModifiedList.Add(elementId);
                        continue;
                    }

                    CurrentSession.ModifiedPropertyList.Add(elementId);
                    try
                    {
                        doc.GetElement(elementId);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }

            if (revitDeletedList.Count > 0)
                foreach (var elementId in revitDeletedList)
                {
                    var geoChanged = data.IsChangeTriggered(elementId, Element.GetChangeTypeGeometry());
                    var isBimDataOnly = ExportDataHolder.IsElementIdConsideredBimDataOnly(elementId);
                    // Every deleted id is recorded, whatever kind of change triggered it.
                    CurrentSession.DeletedList.Add(elementId);
                }

            RunUpdate(doc);
        }

        /// <summary>
        /// Invalidates cached export data for each id so the next export rebuilds it, and returns
        /// in supplementList further ids that must be re-exported with them. Supplements are also
        /// added to CurrentSession's lists, so RunUpdate queues them. The second pass, with
        /// isAlreadySupplement true, skips symbol cleanup, owner collection and relation
        /// propagation. It therefore adds nothing, and recursion stops after one level.
        /// </summary>
        public void RunSupplementalChecks(Document doc, List<Document> linkedDocs, List<ElementId> listToCheck, out List<ElementId> supplementList, bool isAlreadySupplement = false)
        {
            supplementList = new List<ElementId>();
            Logger.CurrentIndentation++;
            foreach (var elementId in listToCheck)
            {
                var wasAdded = CurrentSession.AddedList.Contains(elementId);
                var wasModified = CurrentSession.ModifiedList.Contains(elementId);
                var wasGeoChanged = wasAdded || wasModified;
                var wasPropAdded = CurrentSession.AddedPropertyList.Contains(elementId);
                var wasPropModified = CurrentSession.ModifiedPropertyList.Contains(elementId);
                // True for an id that is only in a property list, e.g. in ModifiedPropertyList but
                // in neither AddedList nor ModifiedList.
                var wasJustPropChanged = (wasPropAdded || wasPropModified) && !wasGeoChanged;
                // BIM data of every checked id is removed so the export recreates it.
                ExportDataHolder.LiveLinkUpdater.RemoveBimData(elementId);
                // Materials are only queued for export; they have no instance or mesh caches to
                // clear.
                if (DocumentUtility.FindElement(doc, linkedDocs, elementId) is Material elementMaterial)
                {
                    ExportDataHolder._MaterialsToBeExported.Add(elementMaterial);
                    continue;
                }

                if (ExportDataHolder._ElementIdToInstanceGuidMap.ContainsKey(elementId))
                {
                    // Property-only elements keep their geometry caches, unless this loop already
                    // re-exports geometry (some id was added or modified). In that case their
                    // caches are cleared too.
                    if (!wasJustPropChanged || ExportDataHolder.LiveLinkUpdater.IsCurrentLoopGeometryExport)
                    {
                        if (ExportDataHolder._ElementIdToSymbolIdMap.TryGetValue(elementId, out var symbolId))
                        {
                            // Only on the first pass. Dropping a symbol's shared meshes means
                            // every element using them must be re-exported, so each owner and each
                            // element of the symbol is added once to both supplementList and
                            // ModifiedList.
                            if (isAlreadySupplement == false)
                            {
                                {
                                    ExportDataHolder._ElementIdToSymbolIdMap.Remove(elementId);
                                    if (ExportDataHolder._SymbolIdToMeshGuidsMap.TryGetValue(symbolId, out var meshIds))
                                    {
                                        ExportDataHolder._SymbolIdToMeshGuidsMap.Remove(symbolId);
                                        foreach (var meshId in meshIds)
                                        {
                                            if (ExportDataHolder._MeshIdToElementIdMap.TryGetValue(meshId, out var ownerElementId))
                                                if (!CurrentSession.ModifiedList.Contains(ownerElementId) && !supplementList.Contains(ownerElementId))
                                                {
                                                    supplementList.Add(ownerElementId);
                                                    CurrentSession.ModifiedList.Add(ownerElementId);
                                                }

                                            ExportDataHolder._MeshIdToMeshMap.Remove(meshId);
                                            ExportDataHolder._MeshIdToElementIdMap.Remove(meshId);
                                        }
                                    }

                                    if (ExportDataHolder._SymbolIdToElementIds.TryGetValue(symbolId, out var elemIds))
                                    {
                                        ExportDataHolder._SymbolIdToElementIds.Remove(symbolId);
                                        foreach (var elemId in elemIds)
                                            if (!CurrentSession.ModifiedList.Contains(elemId) && !supplementList.Contains(elemId))
                                            {
                                                supplementList.Add(elemId);
                                                CurrentSession.ModifiedList.Add(elemId);
                                            }
                                    }
                                }
                            }
                        }

                        // Instance-level meshes of the element are removed as well. On the first
                        // pass each mesh owner not yet queued is queued for re-export.
                        foreach (var instanceId in ExportDataHolder._ElementIdToInstanceGuidMap[elementId])
                            if (ExportDataHolder._InstanceGuidToMeshGuidMap.ContainsKey(instanceId))
                            {
                                var meshId = ExportDataHolder._InstanceGuidToMeshGuidMap[instanceId];
                                ExportDataHolder._InstanceGuidToMeshGuidMap.Remove(instanceId);
                                if (ExportDataHolder._MeshIdToElementIdMap.ContainsKey(meshId))
                                {
                                    var ownerElementId = ExportDataHolder._MeshIdToElementIdMap[meshId];
                                    ExportDataHolder._MeshIdToElementIdMap.Remove(meshId);
                                    if (!CurrentSession.ModifiedList.Contains(ownerElementId) && !supplementList.Contains(ownerElementId) && !isAlreadySupplement)
                                    {
                                        supplementList.Add(ownerElementId);
                                        CurrentSession.ModifiedList.Add(ownerElementId);
                                    }
                                }

                                ExportDataHolder.LiveLinkUpdater.RemoveMeshInstance(instanceId, elementId);
                                ExportDataHolder._MeshIdToMeshMap.Remove(meshId);
                            }

                        // With both entries gone, the coming export creates fresh mappings for
                        // this element.
                        ExportDataHolder._ElementIdToInstanceGuidMap.Remove(elementId);
                        ExportDataHolder._ElementIdToMeshIdMap.Remove(elementId);
                    }
                }

                // Property changes spread to related ids that are not already queued for geometry.
                // An added source puts them in AddedPropertyList; otherwise a source in
                // ModifiedPropertyList puts them there. Each related id joins a list once.
                if ((wasPropAdded || wasPropModified) && ExportDataHolder._ElementRelationIdToElementId.ContainsKey(elementId))
                {
                    var relatedIds = ExportDataHolder._ElementRelationIdToElementId[elementId];
                    if (relatedIds != null && relatedIds.Count != 0)
                    {
                        var needToExportIds = new List<ElementId>();
                        foreach (var relatedId in relatedIds)
                            if (!CurrentSession.AddedList.Contains(relatedId) && !CurrentSession.ModifiedList.Contains(relatedId))
                                needToExportIds.Add(relatedId);

                        if (!isAlreadySupplement)
                        {
                            foreach (var relatedId in needToExportIds)
                                if (wasPropAdded && !CurrentSession.AddedPropertyList.Contains(relatedId))
                                {
                                    CurrentSession.AddedPropertyList.Add(relatedId);
                                    supplementList.Add(relatedId);
                                }
                                else if (CurrentSession.ModifiedPropertyList.Contains(elementId) && !CurrentSession.ModifiedPropertyList.Contains(relatedId))
                                {
                                    CurrentSession.ModifiedPropertyList.Add(relatedId);
                                    supplementList.Add(relatedId);
                                }
                        }
                    }
                }
            }

            Logger.CurrentIndentation--;

            // One recursive pass clears the caches of the supplements themselves; its own output
            // is discarded.
            if (!isAlreadySupplement)
                RunSupplementalChecks(doc, linkedDocs, supplementList, out _, true);
        }

        public void RunViewChangeChecks(Document doc, Transaction transaction)
        {
            if (doc == null)
                return;

            // Stops unless the active view is a 3D view with an active section box; a non-3D view
            // gives null, which ?? turns into false.
            if (!((doc.ActiveView as View3D)?.IsSectionBoxActive ?? false))
                return;

            RunSectionBoxCheck(doc, transaction);
        }

        /// <summary>
        /// Compares every cached element with the section box of ExportDataHolder.View, the
        /// exported view, and not the active one. Intersecting elements are marked modified.
        /// Elements that fail the intersect test but pass the inside test are left alone. Others,
        /// and any element whose check throws, are marked deleted. Elements not found are skipped.
        /// Contains checks keep each id once per list.
        /// </summary>
        public void RunSectionBoxCheck(Document doc, Transaction transaction)
        {
            var view = ExportDataHolder.View;

            if (view == null || !view.IsSectionBoxActive)
                return;

            var outline = DocumentUtility.CreateOutlineFromSectionBox(view.GetSectionBox());

            var filterInsideBox = new BoundingBoxIsInsideFilter(outline);
            var filterIntersectingBox = new BoundingBoxIntersectsFilter(outline);

            var linkedDocs = DocumentUtility.FindLinkedDocuments(doc);
            foreach (var elementId in ExportDataHolder._ElementIdToInstanceGuidMap.Keys)
                try
                {
                    var element = DocumentUtility.FindElement(doc, linkedDocs, elementId);
                    if (element == null)
                        continue;

                    if (filterIntersectingBox.PassesFilter(element))
                    {
                        if (!transaction.ModifiedList.Contains(elementId))
                            transaction.ModifiedList.Add(elementId);
                        continue;
                    }

                    if (filterInsideBox.PassesFilter(element))
                        continue;

                    if (!transaction.DeletedList.Contains(elementId))
                        transaction.DeletedList.Add(elementId);
                }
                catch (Exception e)
                {
                    if (!transaction.DeletedList.Contains(elementId))
                        transaction.DeletedList.Add(elementId);
                }
        }

        /// <summary>
        /// Invoked from RunChecker after CurrentSession is filled; suppressLog defaults to true and
        /// mutes the logger only while the export runs.
        /// </summary>
        public void RunUpdate(Document doc, bool suppressLog = true)
        {
            var linkedDocs = DocumentUtility.FindLinkedDocuments(doc);
            // Set before RunSupplementalChecks because that method reads it when choosing whether
            // property-only elements lose their geometry caches.
            if (CurrentSession.AddedList.Count > 0 || CurrentSession.ModifiedList.Count > 0)
                ExportDataHolder.LiveLinkUpdater.IsCurrentLoopGeometryExport = true;

            Logger.CurrentIndentation++;
            // Deletions run first, so removed elements' data is gone before anything is
            // re-exported.
            RunDelete(CurrentSession.DeletedList);
            Logger.CurrentIndentation--;
            // Only its count matters here: the export runs when any id, supplements included, was
            // queued.
            var needToExportIds = new List<ElementId>();
            needToExportIds.AddRange(CurrentSession.AddedList);
            needToExportIds.AddRange(CurrentSession.ModifiedList);
            needToExportIds.AddRange(CurrentSession.AddedPropertyList);
            needToExportIds.AddRange(CurrentSession.ModifiedPropertyList);

            RunSupplementalChecks(doc, linkedDocs, needToExportIds, out var supplementIds);

            needToExportIds.AddRange(supplementIds);

            // The shared id lists are filled under Mutex, so other code that takes the same lock
            // sees them complete. Distinct drops duplicates within each list.
            lock (ExportDataHolder.LiveLinkUpdater.Mutex)
            {
                ExportDataHolder.LiveLinkUpdater.ElementIdCreateList.AddRange(CurrentSession.AddedList.Distinct());
                ExportDataHolder.LiveLinkUpdater.ElementIdUpdateList.AddRange(CurrentSession.ModifiedList.Distinct());
                ExportDataHolder.LiveLinkUpdater.ElementIdBimDataCreateList.AddRange(CurrentSession.AddedPropertyList.Distinct());
                ExportDataHolder.LiveLinkUpdater.ElementIdBimDataUpdateList.AddRange(CurrentSession.ModifiedPropertyList.Distinct());
            }

            currentlyExporting = true;
            ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress = true;
            if (needToExportIds.Count > 0)
                try
                {
                    Logger.ForceSuppressLog = suppressLog;
                    // commandData and directory are null here, so the document comes from the
                    // settings. The export covers ExportDataHolder.View, the view of the live
                    // link.
                    var exportSettings = new ExportSettings(null, ExportDataHolder.View, null, true);
                    var ctx = new ExportContext(exportSettings);
                    var exporter = new CustomExporter(exportSettings.Document, ctx);
                    exporter.Export(ExportDataHolder.View);
                    Logger.ForceSuppressLog = false;

                    // Reset only after a successful export.
                    ExportDataHolder.SectionBoxUpdate = false;
                }
                catch (Exception e)
                {
                    // On failure the flags are reset and the method returns. The queued id lists
                    // are not cleared and the session is not added to TransactionHistory.
                    Logger.ForceSuppressLog = false;
                    System.Diagnostics.Debug.WriteLine(e);
                    currentlyExporting = false;
                    ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress = false;
                    ExportDataHolder.LiveLinkUpdater.IsCurrentLoopGeometryExport = false;
                    return;
                }

            // Ids in ElementIdDeleteList are deleted as well and added once each to
            // CurrentSession.DeletedList, so the history records them.
            if (ExportDataHolder.LiveLinkUpdater.ElementIdDeleteList.Count > 0)
            {
                RunDelete(ExportDataHolder.LiveLinkUpdater.ElementIdDeleteList);
                foreach (var elementId in ExportDataHolder.LiveLinkUpdater.ElementIdDeleteList)
                    if (!CurrentSession.DeletedList.Contains(elementId))
                        CurrentSession.DeletedList.Add(elementId);
            }

            ExportDataHolder.LiveLinkUpdater.ClearElementIdLists();
            currentlyExporting = false;
            ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress = false;
            ExportDataHolder.LiveLinkUpdater.IsCurrentLoopGeometryExport = false;

            // Merges this change set into the running history.
            TransactionHistory.UpdateTransaction(CurrentSession);
        }

        /// <summary>
        /// Removes BIM data for each id and queues all its instance guids for deletion. Instances
        /// that still have a mesh are also passed to RemoveMeshInstance. The element's entry in
        /// _ElementIdToInstanceGuidMap stays in place.
        /// </summary>
        public void RunDelete(List<ElementId> deleteList)
        {
            foreach (var elementId in deleteList)
            {
                ExportDataHolder.LiveLinkUpdater.RemoveBimData(elementId);
                if (ExportDataHolder._ElementIdToInstanceGuidMap.ContainsKey(elementId))
                {
                    var instanceIds = ExportDataHolder._ElementIdToInstanceGuidMap[elementId];
                    ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.AddRange(instanceIds);
                    foreach (var instanceId in instanceIds)
                        if (ExportDataHolder._InstanceGuidToMeshGuidMap.ContainsKey(instanceId))
                            ExportDataHolder.LiveLinkUpdater.RemoveMeshInstance(instanceId, elementId);
                }
            }
        }

        /// <summary>
        /// Builds batches in a fixed order: mesh create, update and delete, material update, then
        /// BIM data create, update and delete. An empty list gives no batch, and Distinct removes
        /// repeats, e.g. create list {a, a, b} gives one AddTriangleMeshInstance batch of [a, b].
        /// The mesh, material and live-link data are cleared before the batches are returned.
        /// </summary>
        public List<Batch> GetBatchesAndCleanUp()
        {
            var batches = new List<Batch>();

            var meshCreateGuids = ExportDataHolder.LiveLinkUpdater.MeshInstanceCreateList.Distinct().ToList();
            if (meshCreateGuids.Count > 0)
                batches.Add(new Batch(BatchAction.AddTriangleMeshInstance, meshCreateGuids.ToArray()));

            var meshUpdateGuids = ExportDataHolder.LiveLinkUpdater.MeshInstanceUpdateList.Distinct().ToList();
            if (meshUpdateGuids.Count > 0)
                batches.Add(new Batch(BatchAction.UpdateTriangleMeshInstance, meshUpdateGuids.ToArray()));

            var meshDeleteGuids = ExportDataHolder.LiveLinkUpdater.MeshInstanceDeleteList.Distinct().ToList();
            if (meshDeleteGuids.Count > 0)
            {
                batches.Add(new Batch(BatchAction.DeleteTriangleMeshInstance, meshDeleteGuids.ToArray()));
                try
                {
                    // Deleted mesh instances are also removed through the pipe; an exception here
                    // is ignored and the delete batch is still returned.
                    ExportDataHolder.Pipe.Delete(meshDeleteGuids.Select(id => new TriangleMeshInstance { Id = id }));
                }
                catch (Exception ex)
                {
                }
            }

            var materialUpdateGuids = ExportDataHolder.LiveLinkUpdater.MaterialUpdateList.Distinct().ToList();
            if (materialUpdateGuids.Count > 0)
                batches.Add(new Batch(BatchAction.UpdateMaterial, materialUpdateGuids.Select(m => m.Id).ToArray()));

            var bimDataCreateList = ExportDataHolder.LiveLinkUpdater.BimDataCreateList.Distinct().ToList();
            if (bimDataCreateList.Count > 0)
                batches.Add(new Batch(BatchAction.AddBimData, bimDataCreateList.ToArray()));

            var bimDataUpdateList = ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.Distinct().ToList();
            if (bimDataUpdateList.Count > 0)
                batches.Add(new Batch(BatchAction.UpdateBimData, bimDataUpdateList.ToArray()));

            var bimDataDeleteList = ExportDataHolder.LiveLinkUpdater.BimDataDeleteList.Distinct().ToList();
            if (bimDataDeleteList.Count > 0)
            {
                batches.Add(new Batch(BatchAction.DeleteBimData, bimDataDeleteList.ToArray()));
                try
                {
                    // Same for deleted BIM data: pipe errors are ignored and the batch stays in
                    // the result.
                    ExportDataHolder.Pipe.Delete(bimDataDeleteList.Select(id => new BimData { Id = id }));
                }
                catch (Exception ex)
                {
                }
            }

            ExportDataHolder.ClearAllMeshData();
            ExportDataHolder.ClearAllMaterialData();
            ExportDataHolder.LiveLinkUpdater.ClearAllData();

            return batches;
        }

        public string GetAdditionalInformation()
        {
            return "Keeps track of all changes and sends them to WelmeTor while Link is active.";
        }

        public ChangePriority GetChangePriority()
        {
            return (ChangePriority)16;
        }

        public UpdaterId GetUpdaterId()
        {
            return m_updaterId;
        }

        public string GetUpdaterName()
        {
            return "WelmeTor Live Link Tracker";
        }
    }
}
