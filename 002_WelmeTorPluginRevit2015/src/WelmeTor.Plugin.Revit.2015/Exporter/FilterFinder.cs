/*
 * Exports the view filters applied to the current 3D view as BIM "Filter" collections. Each
 * collection is paired with a graphic override that holds the filter's projection fill color,
 * pattern visibility and transparency. AddAllFilters walks the view's filters and hands each
 * applied one to AddFilter. AddFilter gathers matching element ids from the host view and from
 * linked documents, then attaches only the elements already registered in ExportDataHolder.
 * Results, element membership and the view-to-filter relation all live in ExportDataHolder's
 * static maps, so element export has to run first for any members to be attached. During a
 * live-link update the collection guid is also queued for create or update.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using WelmeTor.BIM;
using WelmeTor.FileStream;
using Logger = WelmeTor.Logger;

namespace WelmeTor.Plugin.Revit.Exporter
{
    internal class FilterFinder
    {
        /// <summary>
        /// Walks the view's filters in order and exports only those actually applied; each filter's
        /// log output is indented two levels deeper than the surrounding export.
        /// </summary>
        public void AddAllFilters(ExportSettings exportSettings)
        {
            ICollection<ElementId> filterIds;
            try
            {
                filterIds = exportSettings.View3D.GetFilters();
            }
            catch
            {
                // If the view's filters can't be read, the method exits without exporting or
                // logging anything.
                return;
            }

            // Throws KeyNotFoundException when the document was never registered with a guid; this
            // guid seeds every hashed id built in AddFilter.
            var projectId = ExportDataHolder.DocumentToDocumentGuid[exportSettings.Document];
            Logger.CurrentIndentation++;
            foreach (var filterId in filterIds)
            {
                if (!exportSettings.View3D.IsFilterApplied(filterId))
                {
                    continue;
                }

                Logger.CurrentIndentation++;
                AddFilter(exportSettings, filterId, projectId);
                Logger.CurrentIndentation--;
            }
            Logger.CurrentIndentation--;
        }
        
        /// <summary>
        /// Builds and registers the collection and override for one filter. The view's relation
        /// list in _ElementRelationIdToElementId must already exist, because it is read by indexer.
        /// </summary>
        public void AddFilter(ExportSettings exportSettings, ElementId filterId, Guid projectId)
        {
            // True when this filter was recorded under the view by an earlier call; it decides
            // create versus update for live link and keeps the view's list from gaining a second
            // entry.
            var alreadyExisting = ExportDataHolder._ElementRelationIdToElementId[ExportDataHolder.View.Id].Contains(filterId);
            // A filter already recorded under the view is skipped only when
            // AllowProcessingForElementId also returns false; a filter not yet recorded is always
            // processed.
            if (!ExportDataHolder.AllowProcessingForElementId(filterId) && alreadyExisting)
            {
                var previousSuppressLog = Logger.ForceSuppressLog;
                Logger.ForceSuppressLog = false;
                Logger.ForceSuppressLog = previousSuppressLog;

                return;
            }

            // Ids that don't resolve to a FilterElement end the call without registering anything.
            var filterElement = exportSettings.Document.GetElement(filterId) as FilterElement;
            if (filterElement == null)
            {
                return;
            }

            // Linked documents are searched document-wide, while the host collector below is
            // limited to elements visible in the exported 3D view; a linked document whose
            // collector can't be built is left out.
            var filteredElementCollectors = new List<FilteredElementCollector>();
            foreach (var linkedDocument in exportSettings.LinkedDocuments)
            {
                try
                {
                    filteredElementCollectors.Add(new FilteredElementCollector(linkedDocument));
                }
                catch (Exception)
                {
                    // Handle null document pointers or failures to create valid collector for the linked document gracefully
                    // E.g., linked document not currently loaded in the host model
                }
            }
            filteredElementCollectors.Add(new FilteredElementCollector(exportSettings.Document, exportSettings.View3D.Id));

            var elementIds = new List<ElementId>();
            var parameterElementIds = new List<ElementId>();
            var categoryElementIds = new List<ElementId>();
            var parameterFilterElement = filterElement as ParameterFilterElement;
            if (parameterFilterElement != null)
            {
                try
                {
                    // An ElementParameterFilter built from the rule list passes only elements that
                    // satisfy every rule; hits are gathered across all collectors.
                    var filterRules = parameterFilterElement.GetRules();
                    if (filterRules != null && filterRules.Count != 0)
                    {
                        ElementFilter elementFilter = new ElementParameterFilter(filterRules);
                        foreach (var filterCollector in filteredElementCollectors)
                        {
                            var parameterFilters = filterCollector.WherePasses(elementFilter);
                            parameterElementIds.AddRange(parameterFilters.ToElementIds());
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure during rule matching discards all parameter hits, and the
                    // combination below then treats this as no parameter matches.
                    parameterElementIds = new List<ElementId>();
                }

                try
                {
                    // Category matching runs independently of the rules; a failure here likewise
                    // leaves the category list empty.
                    ElementFilter categoryElementFilter = new ElementMulticategoryFilter(parameterFilterElement.GetCategories());
                    foreach (var filterCollector in filteredElementCollectors)
                    {
                        var categoryFilters = filterCollector.WherePasses(categoryElementFilter);
                        categoryElementIds.AddRange(categoryFilters.ToElementIds());
                    }
                }
                catch (Exception)
                {
                    categoryElementIds = new List<ElementId>();
                }
            }

            // When only one list has entries it is taken as is; when both do, they are intersected
            // in parameter order, e.g. parameter hits {5, 7, 9} and category hits {7, 9, 11} give
            // {7, 9}; two empty lists give no members.
            if (parameterElementIds.Count == 0 && categoryElementIds.Count > 0)
            {
                elementIds.AddRange(categoryElementIds);
            }
            else if (parameterElementIds.Count > 0 && categoryElementIds.Count == 0)
            {
                elementIds.AddRange(parameterElementIds);
            }
            else if (parameterElementIds.Count > 0 && categoryElementIds.Count > 0)
            {
                foreach (var parameterElementId in parameterElementIds)
                {
                    if (categoryElementIds.Contains(parameterElementId))
                    {
                        elementIds.Add(parameterElementId);
                    }
                }
            }

            if (elementIds == null || elementIds.Count == 0)
            {
                elementIds = new List<ElementId>();
            }

            // Overrides and visibility are the ones set for this filter in the exported view.
            var graphicOverrideSettings = exportSettings.View3D.GetFilterOverrides(filterId);
            var visibility = exportSettings.View3D.GetFilterVisibility(filterId);

            var grayProjection = graphicOverrideSettings.IsProjectionFillPatternVisible;
            Autodesk.Revit.DB.Color projectionColor = graphicOverrideSettings.ProjectionFillColor;
            // A filter without a valid projection fill color returns here, so it produces no
            // collection, is not recorded under the view and is not queued for live link.
            if (!projectionColor.IsValid)
            {
                return;
            }

            // Scales the 0–255 channels into the 0–1 range with full opacity.
            var color = ConvertFromRgbToBoundedColor(projectionColor);

            // Both guids are hashed from project, data type and filter id, so re-exporting the
            // same filter yields the same ids; the collection points at the override guid and the
            // override points back at the collection guid.
            var collectionGuid = Utils.GetBimDataHashedGuid(BimDataType.Collection, projectId, filterId.ToString());
            var graphicOverrideGuid = Utils.GetBimDataHashedGuid(BimDataType.GraphicOverride, projectId, filterId.ToString());

            var collection = new WelmeTor.BIM.Collection(projectId, filterId.ToString())
            {
                Name = filterElement.Name,
                GraphicOverrideId = graphicOverrideGuid,
                Visibility = visibility,
                Context = "Filter",
            };

            // The override's Visibility carries the projection fill pattern visibility, while the
            // collection's Visibility carries the filter's visibility in the view.
            var graphicOverride = new GraphicOverride(projectId, filterId.ToString())
            {
                BimDataId = collectionGuid,
                Visibility = grayProjection,
                Red = color.r,
                Green = color.g,
                Blue = color.b,
                Transparency = graphicOverrideSettings.Transparency,
            };

            ExportDataHolder.AddBimData(collection, filterId);
            ExportDataHolder.AddBimData(graphicOverride, filterId);

            // Only elements present in both the element data map and the instance guid map become
            // members; each gets the collection guid added to its ids and is listed in the
            // collection at most once.
            foreach (var elementId in elementIds)
            {
                if (ExportDataHolder._ElementIdToElementDataMap.ContainsKey(elementId) &&
                    ExportDataHolder._ElementIdToInstanceGuidMap.ContainsKey(elementId))
                {
                    // The filter's relation list is created on the first qualifying element;
                    // nothing is appended to it in this loop.
                    if (!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(filterId))
                    {
                        ExportDataHolder._ElementRelationIdToElementId[filterId] = new List<ElementId>();
                    }

                    // A failure for one element is swallowed so the remaining elements are still
                    // attached.
                    try
                    {
                        var element = ExportDataHolder._ElementIdToElementDataMap[elementId];
                        element.AddId(BimDataType.Collection, collectionGuid);
                        if (!collection.ElementIds.Contains(element.Id))
                        {
                            collection.ElementIds.Add(element.Id);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            foreach (var filteredElementCollector in filteredElementCollectors)
            {
                filteredElementCollector.Dispose();
            }

            // Records the filter under the view once, which makes alreadyExisting true on later
            // calls.
            if (!alreadyExisting)
            {
                ExportDataHolder._ElementRelationIdToElementId[ExportDataHolder.View.Id].Add(filterId);
            }

            // A filter id pending creation or update is moved from the element-id list to the
            // matching BIM-data list; otherwise a filter new to this view counts as a create and a
            // known one as an update. Logging is forced on for this block and the previous setting
            // is restored afterwards.
            if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
            {
                var previousSuppressLog = Logger.ForceSuppressLog;
                Logger.ForceSuppressLog = false;
                if (ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataCreate(filterId))
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataCreateList.Add(collection.Id);
                    ExportDataHolder.LiveLinkUpdater.ElementIdBimDataCreateList.Remove(filterId);
                }
                else if (ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataUpdate(filterId))
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.Add(collection.Id);
                    ExportDataHolder.LiveLinkUpdater.ElementIdBimDataUpdateList.Remove(filterId);
                }
                else if (!alreadyExisting)
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataCreateList.Add(collection.Id);
                }
                else
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.Add(collection.Id);
                }
                Logger.ForceSuppressLog = previousSuppressLog;
            }
        }

        /// <summary>
        /// Example: Red 255, Green 128, Blue 0 gives about (1.0, 0.502, 0.0) with alpha 1.
        /// </summary>
        public WelmeTor.FileStream.Color ConvertFromRgbToBoundedColor(Autodesk.Revit.DB.Color color)
        {
            return new WelmeTor.FileStream.Color(color.Red / 255f, color.Green / 255f, color.Blue / 255f, 1);
        }
        
    }
}
