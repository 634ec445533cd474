/*
 * Collects the view filters applied to the export's 3D view, works out which elements each one
 * matches in the host and linked documents, and turns each into a WelmeTor filter resource holding
 * visibility, transparency, colour and element id data. AddAllFilters fills a private dictionary
 * keyed by the filter's integer id, and CopyFilters later hands every stored filter to a WelmeTor
 * document, so the two must be called in that order. Failures while reading filters, building
 * collectors or evaluating filters are logged through ExportContext.LogWriter or swallowed, never
 * rethrown.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;
using System.IO;
using WelmeTor.Json;
using WelmeTor.Format.Resources;
using View = Autodesk.Revit.DB.View;
using Path = System.IO.Path;

namespace WelmeTor.Integration.Revit.Exporter
{
    internal class FilterFinder
    {
        /// <summary>
        /// Holds one exported filter per Revit filter id (ElementId.IntegerValue), filled only by
        /// AddAllFilters.
        /// </summary>
        private readonly Dictionary<int, WelmeTor.Format.Resources.Filter> _filters = new Dictionary<int, WelmeTor.Format.Resources.Filter>();

        /// <summary>
        /// Wraps the single line in an array for ExportContext.LogWriter and passes its result
        /// back; indentation is the nesting level the log line is shown at.
        /// </summary>
        public bool LogWriter(string text, int indentation = 0)
        {
            return ExportContext.LogWriter(indentation, new string[] { text });
        }
        /// <summary>
        /// Empty until AddAllFilters has run; each stored filter is added to the target document
        /// once per call.
        /// </summary>
        public void CopyFilters(WelmeTor.Format.WelmeTor welmetor)
        {
            foreach (var filter in _filters.Values)
                welmetor.AddFilter(filter);
        }

        public void AddAllFilters(ExportSettings ExportSettings)
        {
            // Starts as null because the try block may not assign it; the catch returns before it
            // is used.
            ICollection<ElementId> filterIds = null;
            try
            {
                // Any exception here, including a null View3D, ends AddAllFilters silently with
                // nothing added and nothing logged.
                filterIds = ExportSettings.View3D.GetFilters();
            }
            catch
            {
                return;
            }

            LogWriter("Starting AddAllFilters", 0);
            LogWriter("filterCount: " + filterIds.Count, 0);

            foreach (ElementId filterId in filterIds)
            {
                // Filters that exist on the view but are not applied are skipped without a log
                // line.
                if (ExportSettings.View3D.IsFilterApplied(filterId))
                {
                    LogWriter("FilterFinder: [filterId:" + filterId + "]", 1);

                    Element filterElement = ExportSettings.Document.GetElement(filterId);
                    LogWriter(" FilterFinder: filterElement type [" + filterElement.GetType() + "]", 1);

                    // Elements that are not FilterElements are logged and skipped, so they never
                    // reach the dictionary.
                    FilterElement filter = filterElement as Autodesk.Revit.DB.FilterElement;
                    if (filter == null)
                    {
                        LogWriter("FilterFinder Error: Filter is null", 2);
                        continue;
                    }
                    else
                    {
                        // For linked files, if there's no update from the last STR file,
                        // the ExportContext will move the linked file skipping it.
                        // This will trigger a corrupted document for the FilteredElementCollector below.
                        List<FilteredElementCollector> filteredElementCollectorList = new List<FilteredElementCollector>();
                        // Each linked document gets a collector over the whole document, not
                        // limited to a view; a link whose collector cannot be built is logged and
                        // left out.
                        foreach (Document linkedDocument in ExportSettings.LinkedDocuments)
                        {
                            try
                            {
                                filteredElementCollectorList.Add(new FilteredElementCollector(linkedDocument));
                            }
                            catch (Exception e)
                            {
                                LogWriter("FilterFinder Error: Cannot create filter for " + Path.GetFileName(linkedDocument.PathName) + ". " + e.ToString(), 2);
                            }
                        }
                        // The host collector is restricted to View3D, so only host elements
                        // visible in that view can match, and it is always added after the linked
                        // ones.
                        filteredElementCollectorList.Add(new FilteredElementCollector(ExportSettings.Document, ExportSettings.View3D.Id));

                        List<ElementId> elementIds = new List<ElementId>();
                        List<ElementId> parameterElementIds = new List<ElementId>();
                        List<ElementId> multicategoryElementIds = new List<ElementId>();

                        // Only ParameterFilterElement filters produce element ids; any other
                        // FilterElement subtype is still exported below, with an empty ElementIds
                        // array.
                        if (filter is ParameterFilterElement parameterFilter)
                        {
                            // ---- Parameter section
                            try
                            {
                                ElementFilter ef = parameterFilter.GetElementFilter();
                                // For linked files, if there's no update from the last STR file,
                                // the ExportContext will move the linked file skipping it.
                                // That'll trigger a NullException
                                if (ef != null)
                                {
                                    foreach (FilteredElementCollector filteredElementCollector in filteredElementCollectorList)
                                    {
                                        // WherePasses adds the filter to the collector itself and
                                        // returns it, so this parameter filter stays on the same
                                        // collectors that the category pass uses next.
                                        FilteredElementCollector collector = filteredElementCollector.WherePasses(ef);
                                        parameterElementIds.AddRange(collector.ToElementIds());
                                    }
                                    LogWriter("parameterElementIds.Count: " + parameterElementIds.Count, 3);
                                }
                            }
                            catch (Exception e)
                            {
                                LogWriter("FilterFinder ParameterFilter Error: " + e.ToString(), 2);
                                // Resetting discards ids already gathered from earlier collectors,
                                // so a failure part way through counts as no parameter match.
                                parameterElementIds = new List<ElementId>();
                            }

                            // Section - CategoryIds
                            try
                            {
                                // Use section to see if there's contraint within a multi-category filter
                                // Explicit filtering by category. ElementId is derived by an element's root class, e.g. Opening, FamilyInstance, Group, System, Profile, etc...
                                // The ElementId is identified when creating the filter as well as when putting it into the ParameterFilterElement;
                                    LogWriter("Multi-category", 2);
                                // Built from the categories the filter is defined for; the
                                // collectors here may still carry the parameter filter applied
                                // above.
                                ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(parameterFilter.GetCategories());
                                foreach (FilteredElementCollector filteredElementCollector in filteredElementCollectorList)
                                {
                                    FilteredElementCollector collector = filteredElementCollector.WherePasses(categoryFilter);
                                    multicategoryElementIds.AddRange(collector.ToElementIds());
                                }
                                LogWriter("multicategoryElementIds.Count: " + multicategoryElementIds.Count, 3);
                            }
                            catch (Exception e)
                            {
                                LogWriter("FilterFinder Multi-category Error: " + e.ToString(), 2);
                                // As with the parameter list, a failure leaves the category list
                                // empty so the combining step falls back to parameter data alone.
                                multicategoryElementIds = new List<ElementId>();
                            }
                        }

                        // Section - filters put together
                        if (parameterElementIds.Count == 0 && multicategoryElementIds.Count > 0)
                        {
                            // Only use Category data
                            elementIds.AddRange(multicategoryElementIds);
                        }
                        else if (parameterElementIds.Count > 0 && multicategoryElementIds.Count == 0)
                        {
                            // Only use Parameter data
                            elementIds.AddRange(parameterElementIds);
                        }
                        else  if (parameterElementIds.Count > 0 && multicategoryElementIds.Count > 0)
                        {
                            // Both lists matched, so their intersection is kept in parameter-list
                            // order; for example parameter ids {1,2,3} and category ids {2,3,4}
                            // give {2,3}. Contains is a linear scan, so the cost grows with the
                            // product of both list sizes. When both lists are empty, none of the
                            // branches runs and elementIds stays empty.
                            foreach (ElementId elementId in parameterElementIds)
                            {
                                // When both matches, override Parameter data
                                if (multicategoryElementIds.Contains(elementId))
                                {
                                    elementIds.Add(elementId);
                                }
                            }
                        }

                        // elementIds is created non-empty-safe above, so this branch is entered
                        // when no id survived; the filter is still exported with an empty
                        // ElementIds array.
                        if (elementIds == null || elementIds.Count == 0)
                        {
                            // If null, set dummy to skip
                            LogWriter("FilterFinder: elementIds is null or count == 0. Is null: " + (elementIds == null)+", Count: " + elementIds.Count, 2);
                            elementIds = new List<ElementId>();
                        }
                        LogWriter("elementIds.Count: " + elementIds.Count, 2);

                        // Overrides and visibility are read per filter from the same view the
                        // filter was applied to.
                        OverrideGraphicSettings ogs = ExportSettings.View3D.GetFilterOverrides(filterId);
                        bool isFilterVisible = ExportSettings.View3D.GetFilterVisibility(filterId);

                        // Transparency is stored below as a float; "IsFilterVisible" takes
                        // IsSurfaceForegroundPatternVisible while "AreFilterElementsVisible" takes
                        // GetFilterVisibility, so the JSON keys do not match the Revit property
                        // names.
                        int transparency = ogs.Transparency;
                        bool isSurfaceForegroundPatternVisible = ogs.IsSurfaceForegroundPatternVisible;

                        // Each colour below is written only when it is non-null and IsValid, so an
                        // override that sets no colour leaves its JSON key absent.
                        Autodesk.Revit.DB.Color cutBackgroundPatternColor = ogs.CutBackgroundPatternColor;
                        Autodesk.Revit.DB.Color cutForegroundPatternColor = ogs.CutForegroundPatternColor;
                        Autodesk.Revit.DB.Color surfaceBackgroundPatternColor = ogs.SurfaceBackgroundPatternColor;
                        Autodesk.Revit.DB.Color surfaceForegroundPatternColor = ogs.SurfaceForegroundPatternColor;

                        Autodesk.Revit.DB.Color cutLineColor = ogs.CutLineColor;
                        Autodesk.Revit.DB.Color projectionLineColor = ogs.ProjectionLineColor;

                        // Create vrFilter
                        WelmeTor.Format.Resources.Filter vrFilter = new WelmeTor.Format.Resources.Filter
                        {
                            Name = filter.Name,
                            Id = filterId.IntegerValue,
                            Source = new WelmeTor.Format.Source { Type = WelmeTor.Format.Source.Types.Revit, Version = "2022" },
                            Data = new JsonObject
                            {
                                ["IsFilterVisible"] = new JsonValue(isSurfaceForegroundPatternVisible),
                                ["AreFilterElementsVisible"] = new JsonValue(isFilterVisible),
                                ["Transparency"] = new JsonValue((float)transparency)
                            },
                        };

                        // Section - Color
                        if (cutBackgroundPatternColor != null && cutBackgroundPatternColor.IsValid)
                        {
                            // Channels are copied as floats on the byte scale rather than
                            // normalised, e.g. Red 200, Green 40, Blue 0 becomes [200.0, 40.0,
                            // 0.0]; the cut background pattern colour goes under
                            // "BackgroundColor".
                            vrFilter.Data["BackgroundColor"] = new JsonArray
                            {
                                new JsonValue((float)cutBackgroundPatternColor.Red),
                                new JsonValue((float)cutBackgroundPatternColor.Green),
                                new JsonValue((float)cutBackgroundPatternColor.Blue)
                            };
                        }
                        if (surfaceBackgroundPatternColor != null && surfaceBackgroundPatternColor.IsValid)
                        {
                            // Surface background pattern colour, kept apart from the cut
                            // background colour under its own key.
                            vrFilter.Data["SurfaceBackgroundColor"] = new JsonArray
                            {
                                new JsonValue((float)surfaceBackgroundPatternColor.Red),
                                new JsonValue((float)surfaceBackgroundPatternColor.Green),
                                new JsonValue((float)surfaceBackgroundPatternColor.Blue)
                            };
                        }
                        if (surfaceForegroundPatternColor != null && surfaceForegroundPatternColor.IsValid)
                        {
                            // The surface foreground pattern colour is the one exported as
                            // "ForegroundColor".
                            vrFilter.Data["ForegroundColor"] = new JsonArray
                            {
                                new JsonValue((float)surfaceForegroundPatternColor.Red),
                                new JsonValue((float)surfaceForegroundPatternColor.Green),
                                new JsonValue((float)surfaceForegroundPatternColor.Blue)
                            };
                        }
                        if (projectionLineColor != null && projectionLineColor.IsValid)
                        {
                            // The projection line colour keeps its own name as the key.
                            vrFilter.Data["ProjectionLineColor"] = new JsonArray
                            {
                                new JsonValue((float)projectionLineColor.Red),
                                new JsonValue((float)projectionLineColor.Green),
                                new JsonValue((float)projectionLineColor.Blue)
                            };
                        }
                        if (cutLineColor != null && cutLineColor.IsValid)
                        {
                            // The cut line colour is exported as "LineColor".
                            vrFilter.Data["LineColor"] = new JsonArray
                            {
                                new JsonValue((float)cutLineColor.Red),
                                new JsonValue((float)cutLineColor.Green),
                                new JsonValue((float)cutLineColor.Blue)
                            };
                        }

                        LogWriter("vrFilter [" + filter.Name + "] exported.", 1);

                        JsonArray jsonArray = new JsonArray();
                        foreach (ElementId elementId in elementIds)
                        {
                            // Ids are written as decimal strings of the integer value, e.g. id
                            // 12345 becomes "12345", and ids from linked and host documents share
                            // one array.
                            jsonArray.Add(new JsonValue(elementId.IntegerValue.ToString()));
                        }
                        vrFilter.Data["ElementIds"] = jsonArray;

                        // Dictionary.Add throws for an id already stored, so a FilterFinder can
                        // hold each filter id only once.
                        _filters.Add(filterId.IntegerValue, vrFilter);

                        // The collectors were built for this filter alone, since WherePasses left
                        // its filters on them, so they are disposed before the next filter creates
                        // a fresh set.
                        foreach ( FilteredElementCollector filteredElementCollector in filteredElementCollectorList)
                        {
                            filteredElementCollector.Dispose();
                        }

                    }

                }
            }
        }
    }
}
