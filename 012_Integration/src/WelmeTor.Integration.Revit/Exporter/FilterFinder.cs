/*
 * Collects the view filters applied to the export's 3D view and works out which element ids each
 * one matches, in the host view and in every linked document. Each filter becomes a filter
 * resource that carries its visibility, transparency, colour overrides and matched ids.
 * AddAllFilters fills a private dictionary keyed by filter id, and CopyFilters later passes every
 * stored filter to the output object, so AddAllFilters must run first or nothing is copied.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelmeTor.Integration.Revit.Exporter
{
	class FilterFinder
	{
		/// <summary>
		/// Forwards to ExportContext.LogWriter and returns its result, which the callers here
		/// ignore.
		/// </summary>
		public bool LogWriter(string text, int indentation = 0)
		{
			return ExportContext.LogWriter(indentation, text);
		}

		public void CopyFilters(Format.WelmeTor welmetor)
		{
			foreach (var filter in _filters.Values)
				welmetor.AddFilter(filter);
		}

		public void AddAllFilters(ExportSettings ExportSettings)
		{
			System.Collections.Generic.ICollection<ElementId> filterElementIds;
			try
			{
				// Any exception from GetFilters ends the method before any logging, leaving the
				// dictionary unchanged.
				filterElementIds = ExportSettings.View3D.GetFilters();
			}
			catch
			{
				return;
			}

			LogWriter("Starting AddAllFilters");
			LogWriter("filterCount: " + filterElementIds.Count);
			foreach (var filterElementId in filterElementIds)
			{
				// Filters listed on the view but not applied are skipped and never stored.
				if (ExportSettings.View3D.IsFilterApplied(filterElementId))
				{
					LogWriter("FilterFinder: [filterId:" + filterElementId + "]", 1);
					var filterElement = ExportSettings.Document.GetElement(filterElementId);
					LogWriter(" FilterFinder: filterElement type [" + filterElement.GetType() + "]", 1);
					var filter = filterElement as FilterElement;
					if (filter == null)
					{
						LogWriter("FilterFinder Error: Filter is null", 2);
						continue;
					}
					var collectors = new List<FilteredElementCollector>();
					// Linked documents get whole-document collectors, while the host collector
					// added after this loop is limited to elements in the 3D view. A linked
					// document whose collector cannot be created is logged and left out.
					foreach (var document in ExportSettings.LinkedDocuments)
					{
						try
						{
							collectors.Add(new FilteredElementCollector(document));
						}
						catch (Exception exception)
						{
							LogWriter("FilterFinder Error: Cannot create filter for " + System.IO.Path.GetFileName(document.PathName) + ". " + exception, 2);
						}
					}
					collectors.Add(new FilteredElementCollector(ExportSettings.Document, ExportSettings.View3D.Id));
					var elementIds = new List<ElementId>();
					var parameterElementIds = new List<ElementId>();
					var multicategoryElementIds = new List<ElementId>();

					// Only parameter filters produce ids; any other FilterElement falls through
					// with both lists empty and is stored with an empty ElementIds array.
					var parameterFilter = filter as ParameterFilterElement;
					if (parameterFilter != null)
					{
						try
						{
							var elementFilter = parameterFilter.GetElementFilter();
							if (elementFilter != null)
							{
								foreach (var collector in collectors)
								{
									var filteredElementCollector = collector.WherePasses(elementFilter);
									parameterElementIds.AddRange(filteredElementCollector.ToElementIds());
								}
								LogWriter("parameterElementIds.Count: " + parameterElementIds.Count, 3);
							}
						}
						catch (Exception exception)
						{
							LogWriter("FilterFinder ParameterFilter Error: " + exception, 2);
							// A failure discards partial results, so the combination below sees an
							// empty list rather than a half-filled one.
							parameterElementIds = new List<ElementId>();
						}
						try
						{
							LogWriter("Multi-category", 2);
							// Matches by the filter's categories alone, apart from its parameter
							// rules.
							var elementMulticategoryFilter = new ElementMulticategoryFilter(parameterFilter.GetCategories());

							foreach (var collector in collectors)
							{
								var filteredElementCollector = collector.WherePasses(elementMulticategoryFilter);
								multicategoryElementIds.AddRange(filteredElementCollector.ToElementIds());
							}
							LogWriter("multicategoryElementIds.Count: " + multicategoryElementIds.Count, 3);
						}
						catch (Exception exception)
						{
							LogWriter("FilterFinder Multi-category Error: " + exception, 2);
							multicategoryElementIds = new List<ElementId>();
						}

					}

					// An empty list acts as no constraint. With parameter ids {1,2,3} and category
					// ids {2,3,4} the result is {2,3}. With no parameter ids and category ids {5}
					// it is {5}. If both lists are empty the result stays empty.
					if (parameterElementIds.Count == 0 && multicategoryElementIds.Count > 0)
					{
						elementIds.AddRange(multicategoryElementIds);
					}
					else if (parameterElementIds.Count > 0 && multicategoryElementIds.Count == 0)
					{
						elementIds.AddRange(parameterElementIds);
					}
					else if (parameterElementIds.Count > 0 && multicategoryElementIds.Count > 0)
					{
						foreach (var id in parameterElementIds)
							if (multicategoryElementIds.Contains(id))
								elementIds.Add(id);
					}

					if (elementIds == null || elementIds.Count == 0)
					{
						LogWriter("FilterFinder: elementIds is null or count == 0. Is null: " + (elementIds == null).ToString() + ", Count: " + elementIds.Count, 2);
						elementIds = new List<ElementId>();
					}

					LogWriter("elementIds.Count: " + elementIds.Count, 2);

					var overrides = ExportSettings.View3D.GetFilterOverrides(filterElementId);
					var isVisible = ExportSettings.View3D.GetFilterVisibility(filterElementId);

					var isVisibleOnSurfaces = overrides.IsSurfaceForegroundPatternVisible;
					var cutFgPatternColor = overrides.CutForegroundPatternColor; //Not used
					var cutBgPatternColor = overrides.CutBackgroundPatternColor;
					var surfaceFgPatternColor = overrides.SurfaceForegroundPatternColor;
					var surfaceBgPatternColor = overrides.SurfaceBackgroundPatternColor;
					var cutLineColor = overrides.CutLineColor;
					var projectionLineColor = overrides.ProjectionLineColor;
					// IsFilterVisible takes the surface foreground pattern visibility, while
					// AreFilterElementsVisible takes the view's visibility setting for the filter.
					// The source version is the literal 2020.
					var vrFilter = new Format.Resources.Filter()
					{
						Name = filter.Name,
						Id = filterElementId.IntegerValue,
						Source = new Format.Source() { Type = Format.Source.Types.Revit, Version = "2020" },
						Data = new Format.Json.JsonObject()
						{
							["IsFilterVisible"] = new Format.Json.JsonValue(isVisibleOnSurfaces),
							["AreFilterElementsVisible"] = new Format.Json.JsonValue(isVisible),
							["Transparency"] = new Format.Json.JsonValue(overrides.Transparency),
						}
					};

					// Colours that are not valid are left out, so each colour key in Data is
					// optional for readers.
					if (cutBgPatternColor != null && cutBgPatternColor.IsValid)
						vrFilter.Data["BackgroundColor"] = ColorToJson(cutBgPatternColor);
					if (surfaceBgPatternColor != null && surfaceBgPatternColor.IsValid)
						vrFilter.Data["SurfaceBackgroundColor"] = ColorToJson(surfaceBgPatternColor);
					if (surfaceFgPatternColor != null && surfaceFgPatternColor.IsValid)
						vrFilter.Data["ForegroundColor"] = ColorToJson(surfaceFgPatternColor);
					if (projectionLineColor != null && projectionLineColor.IsValid)
						vrFilter.Data["ProjectionLineColor"] = ColorToJson(projectionLineColor);
					if (cutLineColor != null && cutLineColor.IsValid)
						vrFilter.Data["LineColor"] = ColorToJson(cutLineColor);

					LogWriter("vrFilter [" + filter.Name + "] exported.", 1);
					var elementIdArray = new Format.Json.JsonArray();
					foreach (var elementId in elementIds)
						elementIdArray.Add(new Format.Json.JsonValue(elementId.IntegerValue.ToString()));
					vrFilter.Data["ElementIds"] = elementIdArray;

					// Dictionary.Add throws on a repeated key, so each filter id can be stored
					// only once per FilterFinder instance.
					_filters.Add(filterElementId.IntegerValue, vrFilter);

					foreach (var collector in collectors)
						collector.Dispose();
				}
			}
		}

		/// <summary>
		/// Channels are copied as 0–255 values without normalizing: Red 255, Green 128, Blue 0
		/// becomes [255, 128, 0].
		/// </summary>
		private static Format.Json.JsonArray ColorToJson(Color color)
		{
			var colorArray = new Format.Json.JsonArray();
			colorArray.Add(new Format.Json.JsonValue((float)color.Red));
			colorArray.Add(new Format.Json.JsonValue((float)color.Green));
			colorArray.Add(new Format.Json.JsonValue((float)color.Blue));
			return colorArray;
		}

		private readonly Dictionary<int, Format.Resources.Filter> _filters = new Dictionary<int, Format.Resources.Filter>();
	}
}
