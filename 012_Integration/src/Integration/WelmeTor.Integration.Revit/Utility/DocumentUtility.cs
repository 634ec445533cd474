/*
 * Looks up elements, materials and appearance assets in a host document and then in its linked
 * documents. It keeps shared static maps from element ids and documents to Guids, and from Guids
 * to manifests. FindLinkedDocuments produces the list that the Find methods take. FindElement
 * reads DocumentToDocumentGuid, so every document it searches needs an entry there first, or the
 * Dictionary indexer throws KeyNotFoundException. IsElementHidden decides visibility in a 3D view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RVT = Autodesk.Revit.DB;

namespace WelmeTor.Integration.Revit.Utility
{
    internal class DocumentUtility
    {
        /// <summary>
        /// Filled by FindElement with the Guid of the document where the id was resolved. The key
        /// is the id alone, so a later lookup of the same id replaces the entry.
        /// </summary>
        public static Dictionary<RVT.ElementId, Guid> ElementIdToDocumentGuid = new Dictionary<RVT.ElementId, Guid>();

        public static Dictionary<RVT.Document, Guid> DocumentToDocumentGuid = new Dictionary<RVT.Document, Guid>();

        public static Dictionary<Guid, WelmeTor.Format.Manifest> DocumentGuidToManifest = new Dictionary<Guid, WelmeTor.Format.Manifest>();

        #region Document functions
        /// <summary>
        /// Walks links depth-first, using the list's last item as a stack top. The found list stops
        /// a document reached through several links, or through a cycle, from being scanned twice.
        /// Links whose document is not loaded give null and are skipped. The result is in order of
        /// first discovery.
        /// </summary>
        public static List<RVT.Document> FindLinkedDocuments(RVT.Document document)
        {
            var linkedDocuments = new List<RVT.Document>();

            // Find every documents once
            var documents = new List<RVT.Document>() { document };
            var found = new List<RVT.Document>();
            while (documents.Count > 0)
            {
                var doc = documents[documents.Count - 1];
                documents.RemoveAt(documents.Count - 1);
                found.Add(doc);

                var links = new RVT.FilteredElementCollector(doc).OfCategory(RVT.BuiltInCategory.OST_RvtLinks).OfClass(typeof(RVT.RevitLinkInstance)).ToElements();
                foreach (RVT.Element link in links)
                {
                    // Lookup for linked document
                    var linkedDocument = ((RVT.RevitLinkInstance)link).GetLinkDocument();
                    if (linkedDocument != null)
                    {
                        if (!linkedDocuments.Contains(linkedDocument))
                            linkedDocuments.Add(linkedDocument);
                        // Checking both the visited list and the pending stack keeps one document
                        // from being queued twice.
                        if (!found.Contains(linkedDocument) && !documents.Contains(linkedDocument))
                            documents.Add(linkedDocument);
                    }
                }
            }

            return linkedDocuments;
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Searches the host first and then the linked documents in list order; the first hit wins.
        /// An invalid id returns null without any lookup.
        /// </summary>
        public static RVT.Element FindElement(RVT.Document document, List<RVT.Document> linkedDocuments, RVT.ElementId elementId)
        {
            if (elementId == RVT.ElementId.InvalidElementId)
                return null;

            var element = document.GetElement(elementId);
            if (element != null)
            {
                DocumentUtility.ElementIdToDocumentGuid[elementId] = DocumentToDocumentGuid[document];
                return element;
            }

            // If not, look in linked documents
            if (linkedDocuments != null)
                foreach (var linkedDoc in linkedDocuments)
                {
                    element = linkedDoc.GetElement(elementId);
                    if (element != null)
                    {
                        DocumentUtility.ElementIdToDocumentGuid[elementId] = DocumentToDocumentGuid[linkedDoc];
                        return element;
                    }
                }

            return null;
        }

        /// <summary>
        /// Uses the same search order as FindElement. An element with that id that is not a
        /// Material counts as not found, and the search moves on to the next document.
        /// </summary>
        public static RVT.Material FindMaterial(RVT.Document document, List<RVT.Document> linkedDocuments, RVT.MaterialNode node)
        {
            if (node.MaterialId == RVT.ElementId.InvalidElementId)
                return null;

            var material = document.GetElement(node.MaterialId) as RVT.Material;
            if (material != null)
            {
                return material;
            }

            // If not, look in linked documents
            if (linkedDocuments != null)
                foreach (var linkedDoc in linkedDocuments)
                {
                    material = linkedDoc.GetElement(node.MaterialId) as RVT.Material;
                    if (material != null)
                    {
                        return material;
                    }
                }

            return null;
        }

        /// <summary>
        /// Returns the first AppearanceAssetElement found for the material's asset id, checking the
        /// host and then each link. It records no Guid.
        /// </summary>
        public static RVT.AppearanceAssetElement FindAppearanceAsset(RVT.Document document, List<RVT.Document> linkedDocuments, RVT.Material material)
        {
            var asset = document.GetElement(material.AppearanceAssetId) as RVT.AppearanceAssetElement;
            if (asset != null)
            {
                return asset;
            }

            // If not, look in linked documents
            if (linkedDocuments != null)
                foreach (var linkedDoc in linkedDocuments)
                {
                    asset = linkedDoc.GetElement(material.AppearanceAssetId) as RVT.AppearanceAssetElement;
                    if (asset != null)
                    {
                        return asset;
                    }
                }

            return null;
        }

        /// <summary>
        /// Determines if an element is hidden in a 3D view.
        /// </summary>
        public static bool IsElementHidden(RVT.Element element, RVT.View3D view)
        {
            // The checks run in order. If the element cannot be hidden in the view, it counts as
            // visible. If it is hidden directly, it counts as hidden. Otherwise its category
            // decides, but only when the category allows visibility control. Any exception counts
            // as hidden.
            try
            {
                // Check applicable category and hide category on element
                if (!element.CanBeHidden(view))
                {
                    return false;
                }

                // Check hide on element
                if (element.IsHidden(view))
                {
                    return true;
                }

                // Check hide category on element's category
                return element.Category != null && element.Category.get_AllowsVisibilityControl(view) && view.GetCategoryHidden(element.Category.Id);
            }
            // Element doesn't belong to this view
            catch 
            {
                return true;
            }
        }
        #endregion
    }
}
