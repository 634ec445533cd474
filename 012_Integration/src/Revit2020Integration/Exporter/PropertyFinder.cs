using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using WelmeTor.Format.Resources;
using WelmeTor.Integration.Revit.Utility;
using RevitPropertyFinder = WelmeTor.Plugin.Revit.Exporter.PropertyFinder;

namespace WelmeTor.Integration.Revit.Exporter
{
    /**
     * Collects the parameters of the exported elements and of their types (families)
     * as WelmeTor properties: one property per element, whose FamilyId is its type's property.
     */
    internal class PropertyFinder
    {
        private readonly Dictionary<int, Property> _properties = new Dictionary<int, Property>();

        /**
         * Copy found properties to WelmeTor instance.
         */
        public void CopyProperties(Format.WelmeTor welmetor)
        {
            welmetor.AddProperties(_properties.Values.ToArray());
        }

        public void AddProperty(Element element, Element elementType, ElementId elementId, ElementId typeId)
        {
            if (element == null || _properties.ContainsKey(elementId.IntegerValue))
            {
                return;
            }

            var projectId = DocumentUtility.ElementIdToDocumentGuid[elementId];
            var category = element.Category == null || string.IsNullOrEmpty(element.Category.Name) ? "Default" : element.Category.Name;

            if (elementType != null && !_properties.ContainsKey(typeId.IntegerValue))
            {
                _properties[typeId.IntegerValue] = NewProperty(elementType, typeId, -1, category, projectId);
            }

            var property = NewProperty(element, elementId, elementType == null ? -1 : typeId.IntegerValue, category, projectId);
            try
            {
                if (element is FamilyInstance familyInstance && familyInstance.Room != null)
                {
                    property.AddParameter("RoomInfo", "AssignedRoom", familyInstance.Room.Number.ToString());
                }
            }
            catch (Exception)
            {
                // MEP room association exceptions: happened, but unknown under which circumstances
            }

            _properties[elementId.IntegerValue] = property;
        }

        private static Property NewProperty(Element element, ElementId id, int familyId, string category, Guid projectId)
        {
            var property = new Property
            {
                Id = id.IntegerValue,
                FamilyId = familyId,
                Name = element.Name,
                SourceType = "Revit",
                ResourceId = id.ToString(),
                Category = category,
                LevelId = element.LevelId.IntegerValue,
                ProjectId = projectId
            };

            foreach (Parameter parameter in element.Parameters)
            {
                try
                {
                    if (parameter == null || parameter.Definition == null || parameter.Definition.ParameterGroup == BuiltInParameterGroup.INVALID)
                    {
                        continue;
                    }
                }
                catch
                {
                    // it happened: exceptions were thrown with elements from linked models
                    continue;
                }

                if (!RevitPropertyFinder.GetValue(parameter, out var value) || string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                property.AddParameter(RevitPropertyFinder.GetPropertyGroup(parameter), parameter.Definition.Name, value);
            }

            return property;
        }
    }
}
