using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace WelmeTor.Plugin.Revit.Utility
{
    internal static class DocumentUtility
    {
        /// <summary>
        /// Find a given appearance asset from the document and list of linked documents
        /// </summary>
        public static AppearanceAssetElement? FindAppearanceAsset(Document document, List<Document>? linkedDocuments, Material material)
        {
            // The host document is searched first, then the linked documents in list order. The
            // first match wins.
            var appearanceAssetElement = document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
            if (appearanceAssetElement != null)
                return appearanceAssetElement;
            
            if (linkedDocuments == null)
                return null;
            
            foreach (Document linkedDocument in linkedDocuments)
            {
                appearanceAssetElement = linkedDocument.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
                if (appearanceAssetElement != null)
                    return appearanceAssetElement;
            }
            return null;
        }

        /// <summary>
        /// Find a given element from the document and list of linked documents
        /// </summary>
        public static Element? FindElement(this Document document, List<Document>? linkedDocuments, ElementId elementId)
        {
            // As a side effect, a hit records the source document's Guid, but only if that
            // document is registered in DocumentToDocumentGuid. Otherwise an earlier entry for
            // this id is left as it was.
            if (elementId == ElementId.InvalidElementId)
                return null;
            Element element = document.GetElement(elementId);
            if (element != null)
            {
                if (ExportDataHolder.DocumentToDocumentGuid.ContainsKey(document))
                    ExportDataHolder.ElementIdToDocumentGuid[elementId] = ExportDataHolder.DocumentToDocumentGuid[document];
                return element;
            }
            if (linkedDocuments == null)
                return null;
            foreach(Document linkedDocument in linkedDocuments)
            {
                element = linkedDocument.GetElement(elementId);
                if(element != null)
                {
                    if(ExportDataHolder.DocumentToDocumentGuid.ContainsKey(linkedDocument))
                        ExportDataHolder.ElementIdToDocumentGuid[elementId] = ExportDataHolder.DocumentToDocumentGuid[linkedDocument];
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Find a given material from the document and list of linked documents
        /// </summary>
        public static Material? FindMaterial(Document document, List<Document>? linkedDocuments, ElementId materialId)
        {
            if (materialId == ElementId.InvalidElementId)
                return null;
            
            Material? material = document.GetElement(materialId) as Material;
            if (material != null)
                return material;
            
            if (linkedDocuments == null)
                return null;

            foreach (Document linkedDocument in linkedDocuments)
            {
                material = linkedDocument.GetElement(materialId) as Material;
                if (material != null)
                    return material;
            }
            return null;
        }

        /// <summary>
        /// Create a new model space Outline from a bounding box. 
        /// </summary>
        public static Outline CreateOutlineFromSectionBox(this BoundingBoxXYZ sectionBox)
        {
            XYZ min = sectionBox.Min;
            XYZ max = sectionBox.Max;
            Autodesk.Revit.DB.Transform trans = sectionBox.Transform;

            // The Outline starts as a single point at the transformed min. All eight corners are
            // then transformed and added, so a rotated section box still gives its axis-aligned
            // bounds in model coordinates.
            Outline bounds = new Outline(trans.OfPoint(min), trans.OfPoint(min));
            bounds.AddPoint(trans.OfPoint(max));
            bounds.AddPoint(trans.OfPoint(new XYZ(max.X, min.Y, min.Z)));
            bounds.AddPoint(trans.OfPoint(new XYZ(max.X, min.Y, max.Z)));
            bounds.AddPoint(trans.OfPoint(new XYZ(max.X, max.Y, min.Z)));
            bounds.AddPoint(trans.OfPoint(new XYZ(min.X, min.Y, max.Z)));
            bounds.AddPoint(trans.OfPoint(new XYZ(min.X, max.Y, min.Z)));
            bounds.AddPoint(trans.OfPoint(new XYZ(min.X, max.Y, max.Z)));
            return bounds;
        }

        /// <summary>
        /// Find all linked documents from the given document using a linked-list approach
        /// </summary>
        public static List<Document>? FindLinkedDocuments(Document document)
        {
            // This list will return all documents that need to be called get geometry from
            var linkedDocumentCollection = new List<Document>();
            // This list is used as a link list queue for finding documents.
            List<Document> looper = new List<Document>() { document };
            // This list is used to keep track of all documents that have already been visited.
            List<Document> recorder = new List<Document>();

            // Taking the last entry makes this a depth-first walk, so links nested inside links
            // are found too. Recorder and the looper check stop documents that link back in a
            // cycle from being visited again.
            while (looper.Count > 0)
            {
                Document current = looper[looper.Count - 1];
                looper.RemoveAt(looper.Count - 1);
                recorder.Add(current);

                var linkedInstances = new FilteredElementCollector(current)
                                            .OfCategory(BuiltInCategory.OST_RvtLinks)
                                            .OfClass(typeof(RevitLinkInstance))
                                            .ToElements();

                foreach (var linkInstance in linkedInstances)
                {
                    // Since the instance are all revit link instances, we can cast them safely.
                    Document linkDocument = ((RevitLinkInstance)linkInstance).GetLinkDocument();

                    if (linkDocument != null)
                    {
                        if (!linkedDocumentCollection.Contains(linkDocument))
                            linkedDocumentCollection.Add(linkDocument);
                        if (!recorder.Contains(linkDocument) && !looper.Contains(linkDocument))
                            looper.Add(linkDocument);
                    }
                }
            }
            // Holds each linked document once and leaves out the starting document. It is empty,
            // never null, when there are no links.
            return linkedDocumentCollection;
        }

        /// <summary>
        /// A null element, or any exception thrown by Revit, counts as hidden so the caller skips
        /// it. An element that cannot be hidden in this view counts as visible.
        /// </summary>
        public static bool IsElementHidden(this Element element, View3D view)
        {
            if (element == null)
                return true;

            try
            {
                if (!element.CanBeHidden(view))
                    return false;
                else if (element.IsHidden(view))
                    return true;

                return false; // If element is visible in the active view, then process it
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Returns only instances, never types, whose category has material quantities. Elements
        /// without a category are skipped.
        /// </summary>
        public static List<Element>? GetAllModelElements(Autodesk.Revit.DB.Document doc)
        {
            var listAll = new List<Element>();
            var col = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (var item in col)
            {
                if (item.Category == null || item.Category is null || !item.Category.HasMaterialQuantities) continue;
                if (item.Category.HasMaterialQuantities == true)
                {
                    listAll.Add(item);
                }
            }
            return listAll;
        }
    }
}
