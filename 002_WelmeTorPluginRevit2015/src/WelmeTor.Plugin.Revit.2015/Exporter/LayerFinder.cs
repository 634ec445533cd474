/*
 * Groups exported elements into one "Layer" collection per Revit category, with a shared "Default"
 * collection for elements that have no category. The collection guid is hashed from the project
 * and the category id. Every element of a category therefore lands in the same collection, whether
 * that collection is created here or found in ExportDataHolder's collection map. Each categorized
 * element is also recorded once under its category id in the relation map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using WelmeTor.BIM;
using Logger = WelmeTor.Logger;

namespace WelmeTor.Plugin.Revit.Exporter
{
    internal class LayerFinder
    {
        /// <summary>
        /// Its keys are what GetLayerGuids returns, as a fresh list.
        /// </summary>
        private readonly Dictionary<Guid, Collection> _layers = new Dictionary<Guid, Collection>();

        public void AddLayer(Guid projectId, ElementId elementId, Category category)
        {
            string collectionId = category == null ? "Default" : category.Id.ToString();
            string collectionName = category == null ? "Default" : category.Name;

            var collectionGuid = Utils.GetBimDataHashedGuid(BimDataType.Collection, projectId, collectionId);

            Collection collection;
            // An entry that can't be read as a collection makes the call return without attaching
            // the element.
            if (ExportDataHolder._CollectionIdToCollectionMap.ContainsKey(collectionGuid))
            {
                try
                {
                    collection = BimData.AsCollection(ExportDataHolder._CollectionIdToCollectionMap[collectionGuid]);
                    if (collection == null)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
            else
            {
                collection = new Collection(projectId, collectionId)
                {
                    Name = collectionName,
                    Visibility = true,
                    Context = "Layer",
                };
                ExportDataHolder.AddBimData(collection);
            }

            // The element must already be in the element data map, or the indexer throws.
            var instance = ExportDataHolder._ElementIdToElementDataMap[elementId];
            instance.AddId(BimDataType.Collection, collectionGuid);
            if (!collection.ElementIds.Contains(instance.Id))
            {
                collection.ElementIds.Add(instance.Id);
            }

            // The Default layer has no category id to relate the element to.
            if (category == null)
            {
                return;
            }

            if (!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(category.Id))
            {
                ExportDataHolder._ElementRelationIdToElementId[category.Id] = new List<ElementId>();
            }

            // Keeps each element at most once in its category's relation list.
            if (!ExportDataHolder._ElementRelationIdToElementId[category.Id].Contains(elementId))
            {
                ExportDataHolder._ElementRelationIdToElementId[category.Id].Add(elementId);
            }
        }

        public List<Guid> GetLayerGuids()
        {
            return _layers.Keys.ToList();
        }
    }
}
