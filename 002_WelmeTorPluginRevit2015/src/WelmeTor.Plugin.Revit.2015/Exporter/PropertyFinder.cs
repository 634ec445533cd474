/*
 * Turns a Revit element's parameters into BIM Family and Property objects and records which
 * parameters and ids relate to which elements. AddFamily and AddProperty each build at most one
 * object per elementId for this finder instance and cache its guid. Later calls with the same id
 * only return that guid and append to the relation list. Each parameter passes through GetValue to
 * become a string and through GetPropertyGroup to get a readable group label; blank values and
 * parameters in the INVALID group are left out. All relations go into ExportDataHolder's shared
 * _ElementRelationIdToElementId map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;
using WelmeTor.BIM;
using Logger = WelmeTor.Logger;

namespace WelmeTor.Plugin.Revit.Exporter
{
    public class PropertyFinder
    {
        /// <summary>
        /// Per-instance caches from the keying elementId to the guid of the Family or Property
        /// built for it.
        /// </summary>
        private readonly Dictionary<ElementId, Guid> _familyIds = new Dictionary<ElementId, Guid>();
        private readonly Dictionary<ElementId, Guid> _propertyIds = new Dictionary<ElementId, Guid>();

        /// <summary>
        /// elementId keys the family and selects its document guid, while element supplies the
        /// parameters; familyId stays Guid.Empty when element is null.
        /// </summary>
        public void AddFamily(Autodesk.Revit.DB.Element element, ElementId elementId, out Guid familyId)
        {
            familyId = Guid.Empty;
            if (element == null)
            {
                return;
            }

            if (!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(elementId))
            {
                ExportDataHolder._ElementRelationIdToElementId[elementId] = new List<ElementId>();
            }

            // On the cached path the element id is appended again, so the relation list can hold
            // repeats.
            if (_familyIds.TryGetValue(elementId, out familyId))
            {
                ExportDataHolder._ElementRelationIdToElementId[elementId].Add(element.Id);
                return;
            }

            // ElementIdToDocumentGuid must hold elementId, or the indexer throws.
            var familyModel = new WelmeTor.BIM.Family(
                ExportDataHolder.ElementIdToDocumentGuid[elementId],
                elementId.ToString(),
                null
            );
            foreach (Parameter parameter in element.Parameters)
            {
                try
                {
                    // A parameter whose definition can't be read is skipped rather than ending the
                    // loop.
                    if (parameter.Definition.ParameterGroup == BuiltInParameterGroup.INVALID)
                    {
                        continue;
                    }
                }
                catch
                {
                    // it happened: exceptions were thrown with elements from linked models 
                    continue;
                }

                string value;
                // A parameter is kept only when it has a handled storage type and a non-blank text
                // value; its id then gains the element id in the relation map.
                if (!GetValue(parameter, out value) || string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                familyModel.AddParameter(GetPropertyGroup(parameter), parameter.Definition.Name, value);
                if (!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(parameter.Id))
                {
                    ExportDataHolder._ElementRelationIdToElementId[parameter.Id] = new List<ElementId>();
                }

                ExportDataHolder._ElementRelationIdToElementId[parameter.Id].Add(element.Id);
            }

            // The guid is cached only after every parameter has been added.
            _familyIds[elementId] = familyModel.Id;
            familyId = familyModel.Id;

            ExportDataHolder.AddBimData(familyModel, elementId);
            ExportDataHolder._ElementRelationIdToElementId[elementId].Add(element.Id);
        }

        /// <summary>
        /// Uses the same caching and relation scheme as AddFamily; the Property is named after the
        /// element and takes its category name, or "Default" when the category is missing or its
        /// name is empty.
        /// </summary>
        public void AddProperty(Autodesk.Revit.DB.Element element, ElementId elementId, out Guid propertyId)
        {
            propertyId = Guid.Empty;
            if (element == null)
            {
                return;
            }

            if (!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(elementId))
            {
                ExportDataHolder._ElementRelationIdToElementId[elementId] = new List<ElementId>();
            }

            if (_propertyIds.TryGetValue(elementId, out propertyId))
            {
                ExportDataHolder._ElementRelationIdToElementId[elementId].Add(element.Id);
                return;
            }

            var propertyModel = new Property(
                ExportDataHolder.ElementIdToDocumentGuid[elementId], 
                elementId.ToString(), 
                null
            )
            {
                Name = element.Name,
                Category = element.Category == null || string.IsNullOrEmpty(element.Category.Name) ? "Default" : element.Category.Name,
            };

            foreach (Parameter parameter in element.Parameters)
            {
                // Null parameters or definitions are skipped before the group is read.
                if (parameter == null || parameter.Definition == null || parameter.Definition.ParameterGroup == BuiltInParameterGroup.INVALID)
                {
                    continue;
                }

                string value;
                if (!GetValue(parameter, out value) || string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                propertyModel.AddParameter(GetPropertyGroup(parameter), parameter.Definition.Name, value);
                if (!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(parameter.Id))
                {
                    ExportDataHolder._ElementRelationIdToElementId[parameter.Id] = new List<ElementId>();
                }

                ExportDataHolder._ElementRelationIdToElementId[parameter.Id].Add(element.Id);
            }

            // A family instance placed in a room gets an extra RoomInfo/AssignedRoom parameter
            // with the room number; familyInstance is the element itself, so its own id is added
            // under its own id in the relation map. Exceptions here are ignored and the property
            // is still registered.
            try
            {
                FamilyInstance familyInstance = element as FamilyInstance;
                if (familyInstance != null)
                {
                    if (familyInstance.Room != null)
                    {
                        propertyModel.AddParameter("RoomInfo", "AssignedRoom", familyInstance.Room.Number.ToString());
                        if (!ExportDataHolder._ElementRelationIdToElementId.ContainsKey(familyInstance.Id))
                        {
                            ExportDataHolder._ElementRelationIdToElementId[familyInstance.Id] = new List<ElementId>();
                        }

                        ExportDataHolder._ElementRelationIdToElementId[familyInstance.Id].Add(element.Id);
                    }
                }
            }
            catch (Exception)
            {
                // MEP room association exceptions: happened, but unknown under which circumstances
            }

            ExportDataHolder.AddBimData(propertyModel);

            _propertyIds[elementId] = propertyModel.Id;
            propertyId = propertyModel.Id;

            ExportDataHolder._ElementRelationIdToElementId[elementId].Add(element.Id);
        }

        private static readonly Dictionary<string, string> _groupCultures = new Dictionary<string, string>();

        /// <summary>
        /// Turns the group enum name into a title-cased label, e.g. PG_IDENTITY_DATA becomes
        /// IDENTITY_DATA, then "identity data", then "Identity Data"; INVALID keeps its name and
        /// becomes "Invalid". Results are cached in the static dictionary, which all instances
        /// share.
        /// </summary>
        public static string GetPropertyGroup(Parameter parameter)
        {
            var group = parameter.Definition.ParameterGroup.ToString();
            // remove PG_ prefix in the case we don't have an invalid group
            if (parameter.Definition.ParameterGroup != BuiltInParameterGroup.INVALID)
            {
                // Drops the three-character PG_ prefix carried by the valid group names.
                group = group.Substring(3);
            }

            string cultureGroup;
            if (!_groupCultures.TryGetValue(group, out cultureGroup))
            {
                // Lower-casing first matters because ToTitleCase leaves all-uppercase words
                // unchanged; the fixed en-US culture keeps labels independent of the user's
                // locale.
                cultureGroup = new CultureInfo("en-US", false).TextInfo.ToTitleCase(group.Replace('_', ' ').ToLower());
                _groupCultures.Add(group, cultureGroup);
            }

            return cultureGroup;
        }

        /// <summary>
        /// Returns false only for storage types other than the four handled. The string may still
        /// be null or empty, which callers treat as no value. Yes/No integers become "True" or
        /// "False"; other integers, doubles and element ids use Revit's display formatting; strings
        /// are taken raw.
        /// </summary>
        public static bool GetValue(Parameter para, out string value)
        {
            switch (para.StorageType)
            {
                case StorageType.Integer:
                    value = para.Definition.ParameterType == ParameterType.YesNo
                        ? (para.AsInteger() != 0).ToString()
                        : para.AsValueString();
                    return true;
                case StorageType.Double:
                    value = para.AsValueString();
                    return true;
                case StorageType.String:
                    value = para.AsString();
                    return true;
                case StorageType.ElementId:
                    value = para.AsValueString();
                    return true;
                default:
                    value = null;
                    return false;
            }
        }
    }
}
