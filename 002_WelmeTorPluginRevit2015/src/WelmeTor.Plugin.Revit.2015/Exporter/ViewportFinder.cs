/*
 * Exports a 3D view's camera as a BIM Viewport, with the eye position in meters plus the forward
 * and up directions. Every layer guid reported by the given LayerFinder is marked visible in it.
 * The viewport is then registered and related to the current view. During a live-link update its
 * guid is also queued for create or update.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using WelmeTor.BIM;
using WelmeTor.Plugin.Revit.Exporter;
using WelmeTor.Plugin.Revit.Utility;
using Logger = WelmeTor.Logger;

namespace WelmeTor.Plugin.Revit.Exporter
{
    internal class ViewportFinder
    {
        public void AddViewport(ElementId viewportId, string viewportName, ViewOrientation3D orientation, LayerFinder layerFinder, System.Guid projectId)
        {
            // Both the current view and the viewport must be allowed by ExportDataHolder;
            // otherwise nothing is exported.
            var visualizationId = ExportDataHolder.View.Id;
            if (!ExportDataHolder.AllowProcessingForElementId(visualizationId))
                return;
            if (!ExportDataHolder.AllowProcessingForElementId(viewportId))
                return;

            var viewport = new WelmeTor.BIM.Viewport(projectId, viewportId.ToString())
            {
                Name = viewportName,
                Position = orientation.EyePosition.ToMeterVector3(),
                Forward  = orientation.ForwardDirection.ToVector3(),
                Up       = orientation.UpDirection.ToVector3(),
            };
            foreach (var layerGuid in layerFinder.GetLayerGuids())
            {
                viewport.SetCollectionVisibility(layerGuid, true);
            }

            ExportDataHolder.AddBimData(viewport, viewportId);

            // Read before the viewport-to-view link is added; the view's relation list must
            // already exist, since it is read by indexer.
            var existingRelation = ExportDataHolder._ElementRelationIdToElementId[visualizationId].Contains(viewportId);
            if (!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(viewportId))
            {
                ExportDataHolder._ElementRelationIdToElementId[viewportId] = new List<ElementId>();
            }
            if (!ExportDataHolder._ElementRelationIdToElementId[viewportId].Contains(visualizationId))
            {
                ExportDataHolder._ElementRelationIdToElementId[viewportId].Add(visualizationId);
            }

            if (ExportDataHolder.LiveLinkUpdater.IsUpdateInProgress)
            {
                var previousSuppressLog = Logger.ForceSuppressLog;
                Logger.ForceSuppressLog = false;
                // The viewport is queued as a create when it is pending creation or not related to
                // the view, and as an update only when it is pending update; otherwise it is not
                // queued.
                if (ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataCreate(viewportId) || !existingRelation)
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataCreateList.Add(viewport.Id);
                }
                else if (ExportDataHolder.LiveLinkUpdater.IsElementIdInBimDataUpdate(viewportId))
                {
                    ExportDataHolder.LiveLinkUpdater.BimDataUpdateList.Add(viewport.Id);
                }
                Logger.ForceSuppressLog = previousSuppressLog;
            }
        }
    }
}
