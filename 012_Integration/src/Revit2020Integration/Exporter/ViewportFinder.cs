using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using WelmeTor.Format;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Integration.Revit.Utility;
using Plane = WelmeTor.Format.Resources.Geometry.Plane;
using Viewport = WelmeTor.Format.Resources.Viewport;
using Transform = Autodesk.Revit.DB.Transform;

namespace WelmeTor.Integration.Revit.Exporter
{
    /**
    * Get current viewport informations from the revit view3d
    */
    class ViewportFinder
    {
        /// <summary>
        /// Every dictionary below is keyed by view name. Two views with the same name share one
        /// viewport, one filter and one pair of element lists.
        /// </summary>
        private readonly Dictionary<string, Viewport> _viewports = new Dictionary<string, Viewport>();
        private readonly Dictionary<string, BoundingBoxIsInsideFilter> _viewsBoundingBoxFilter = new Dictionary<string, BoundingBoxIsInsideFilter>();
        private readonly Dictionary<string, List<ElementId>> _viewsElementVisibleList = new Dictionary<string, List<ElementId>>();
        private readonly Dictionary<string, List<ElementId>> _viewsElementHiddenList = new Dictionary<string, List<ElementId>>();
        /// <summary>
        /// These are the views registered through AddSectionFilter. AddElementToVisibilityList
        /// tests each element against every view listed here.
        /// </summary>
        private readonly List<View3D> _viewList = new List<View3D>();

        /**
         * Copy found viewports to WelmeTor instance.
         * 
         * Using WelmeTor.AddViewport.
         */
        public void CopyViewports(Format.WelmeTor welmetor)
        {
            // If AddViewport stored a name more than once, that viewport appears here only once,
            // with its last values.
            foreach (var view in _viewports.Values)
            {
                welmetor.AddViewport(view);
            }
        }

        /** 
         * Add BoundingBoxInsideFilter for view name key
         * so later checking whether an element is inside or out
         * of a clipping box.
         * 
         * The BoundingBoxIsInsideFilter.PassesFilter will return
         * true if an element is inside clipping box, and false if the element
         * is outside the clipping box.
         */
        public void AddSectionFilter(View3D view, BoundingBoxIsInsideFilter filter)
        {
            // A view is registered even without an active section box, so it still collects
            // visibility lists. Such a view gets no filter, and every element passes for it.
            if (!_viewList.Contains(view))
            {
                _viewList.Add(view);
            }
            if (view.IsSectionBoxActive)
            {
                // This replaces any filter stored earlier under the same view name.
                _viewsBoundingBoxFilter[view.Name] = filter;
            }
        }

        /**
         * Check for all viewport, if item is outside of a clipping box.
         *  
         * The list will be used on like this.
         * ElementVisibilityList = view visible items
         * ElementVisibilityListRepresentsHiddenItems = item is hidden in view
         * 
         * So we need to calculate do we need to store visible or hidden elements
         * for current list.
         * If hidden elements count is less than visible elements count, 
         * then store ONLY hidden elements, and set hidden elements to be true.
         * Otherwise store only visible items, and set hidden to false.
         */
        public void AddElementToVisibilityList(Element element)
        {
            // Register views before feeding elements here. A view added later misses every element
            // already processed.
            foreach (View3D v in _viewList)
            {
                // Skip if sectionFilter and outside of viewport section.
                if (_viewsBoundingBoxFilter.TryGetValue(v.Name, out BoundingBoxIsInsideFilter vFilter) && !vFilter.PassesFilter(element))
                {
                    // Elements outside the section box go into neither list. They count toward
                    // neither side of the hidden/visible choice in AddViewport.
                    continue;
                }

                // Check if we already have key for this view and create one if doens't exist
                // Initially we don't know how we should list elements, so we add to both, just to be sure it won't fail when we are adding for the first time
                if (!_viewsElementVisibleList.ContainsKey(v.Name))
                {
                    // Both lists are created together, so AddViewport finds either both or
                    // neither. A view whose filter rejected every element keeps neither and gets
                    // no visibility list.
                    _viewsElementVisibleList.Add(v.Name, new List<ElementId>());
                }
                if (!_viewsElementHiddenList.ContainsKey(v.Name))
                {
                    _viewsElementHiddenList.Add(v.Name, new List<ElementId>());
                }

                if (DocumentUtility.IsElementHidden(element, v))
                {
                    // Ids are not deduplicated here. Passing one element twice adds its id twice,
                    // and AddViewport removes the duplicate later.
                    _viewsElementHiddenList[v.Name].Add(element.Id);
                    continue;
                }

                _viewsElementVisibleList[v.Name].Add(element.Id);
            }
        }

        /**
         * Add Viewport to _viewports. 
         */
        public void AddViewport(View3D view, LayerFinder layerFinder, Guid projectId)
        {
            string viewName = view.Name;
            ExportContext.LogWriter(1, $"[AddViewport] Adding {viewName}");
            ViewOrientation3D vi = view.GetOrientation();

            List<Plane> sectionPlanes = null;
            Vector3 boundingBoxMax = null;
            Vector3 boundingBoxMin = null;
            // If reading the section box throws, the viewport is still stored. Any bound or plane
            // not assigned before the exception stays null.
            if (view.IsSectionBoxActive)
            {
                ExportContext.LogWriter(2, "[AddViewport] Adding section box");
                try
                {
                    BoundingBoxXYZ sectionBox = view.GetSectionBox();
                    if (sectionBox != null && sectionBox.Transform != null)
                    {
                        // Both corners go from section box coordinates to model coordinates before
                        // conversion. Bounds and planes then share one frame, in meters.
                        XYZ max = sectionBox.Transform.OfPoint(sectionBox.Max);
                        XYZ min = sectionBox.Transform.OfPoint(sectionBox.Min);
                        boundingBoxMax = max.ToMeterVector3();
                        boundingBoxMin = min.ToMeterVector3();
                        ExportContext.LogWriter(2, "[AddViewport] Get section planes");
                        sectionPlanes = GetSectionPlanes(boundingBoxMax, boundingBoxMin, sectionBox.Transform);
                    }
                }
                catch (Exception e)
                {
                    ExportContext.LogWriter(2, $"[AddViewport] Error while adding section box. {e}");
                }
                ExportContext.LogWriter(2, "[AddViewport] Finished adding section box");
            }

            // This overwrites any earlier viewport stored under the same name.
            _viewports[viewName] = new Viewport
            {
                Name = viewName,
                WorldPosition = vi.EyePosition.ToMeterVector3(),
                ForwardDirection = vi.ForwardDirection.ToVector3(),
                UpDirection = vi.UpDirection.ToVector3(),
                BoundingBoxMax = boundingBoxMax,
                BoundingBoxMin = boundingBoxMin,
                ProjectId = projectId,
                ClippingPlanes = sectionPlanes
            };

            // Every known layer starts visible. This method never hides a layer.
            foreach (string layerName in layerFinder.GetLayerNames())
            {
                _viewports[viewName].SetLayerVisibility(layerName, true);
            }

            // ElementVisibilityList is set only if AddElementToVisibilityList already recorded an
            // element for this view.
            if (_viewsElementVisibleList.TryGetValue(view.Name, out List<ElementId> visibleElements))
            {
                if (_viewsElementHiddenList.TryGetValue(view.Name, out List<ElementId> hiddenElements))
                {
                    // The shorter list is stored. For example, 3 hidden and 10 visible ids store
                    // the 3 hidden ids with the flag true. Equal counts store the visible list.
                    // Counts are taken before duplicates are removed.
                    bool hiddenListContainsLessItems = hiddenElements.Count < visibleElements.Count;
                    _viewports[viewName].ElementVisibilityListRepresentsHiddenItems = hiddenListContainsLessItems;
                    if (hiddenListContainsLessItems)
                    {
                        // Removing duplicated items
                        _viewports[viewName].ElementVisibilityList = hiddenElements.Select(e => e.IntegerValue).Distinct().ToList();
                    }
                    else
                    {
                        // Removing duplicated items
                        _viewports[viewName].ElementVisibilityList = visibleElements.Select(e => e.IntegerValue).Distinct().ToList();
                    }
                }
            }

            ExportContext.LogWriter(1, $"[AddViewport] Finish adding {viewName}");
        }

        /**
        * Let's generate what we have in forge
        * max(ymax plane) XY
        * max(xmax plane) YZ
        * max(zmax plane) XZ
        * min(ymin plane) XY
        * min(xmin plane) YZ
        * min(zmin plane) XZ
        */
        public List<Plane> GetSectionPlanes(Vector3 boundingMax, Vector3 boundingMin, Transform transform)
        {
            // This builds six planes, one per box face. The normals +Y, +X and +Z pass through
            // boundingMax, then -Y, -X and -Z through boundingMin, each pointing out of the box.
            // OfVector applies the transform without translation, so the normals follow the box
            // orientation. The points are already in model coordinates. Normals are directions and
            // are not scaled to meters.
            List<Plane> clippingPlaneList = new List<Plane>();
            clippingPlaneList.Add(new Plane(
                transform.OfVector(new XYZ(0, 1, 0)).ToVector3(),
                boundingMax
            ));
            clippingPlaneList.Add(new Plane(
                transform.OfVector(new XYZ(1, 0, 0)).ToVector3(),
                boundingMax
            ));
            clippingPlaneList.Add(new Plane(
                transform.OfVector(new XYZ(0, 0, 1)).ToVector3(),
                boundingMax
            ));
            clippingPlaneList.Add(new Plane(
                transform.OfVector(new XYZ(0, -1, 0)).ToVector3(),
                boundingMin
            ));
            clippingPlaneList.Add(new Plane(
                transform.OfVector(new XYZ(-1, 0, 0)).ToVector3(),
                boundingMin
            ));
            clippingPlaneList.Add(new Plane(
                transform.OfVector(new XYZ(0, 0, -1)).ToVector3(),
                boundingMin
            ));
            return clippingPlaneList;
        }
    }
}
