// Stand-in for Rhino.RhinoDoc of RhinoCommon: the open model's units and tables (objects, layers, materials,
// render materials, groups, block definitions, named views). Changing the model units with scaling scales the
// geometry, the block placements and the named views, as Rhino does.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino
{
    public enum UnitSystem { None, Microns, Millimeters, Centimeters, Meters, Kilometers, Inches, Feet }

    public class RhinoDoc
    {
        public RhinoDoc()
        {
            Objects = new ObjectTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
        }

        public static RhinoDoc ActiveDoc { get; set; }

        /// <summary>The file name (House.3dm); empty while unsaved.</summary>
        public string Name { get; set; } = "";

        /// <summary>The full path of the file; empty while unsaved.</summary>
        public string Path { get; set; } = "";

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
        public ObjectTable Objects { get; }
        public LayerTable Layers { get; } = new LayerTable();
        public MaterialTable Materials { get; } = new MaterialTable();
        public List<RenderMaterial> RenderMaterials { get; } = new List<RenderMaterial>();
        public GroupTable Groups { get; } = new GroupTable();
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public List<ViewInfo> NamedViews { get; } = new List<ViewInfo>();

        public bool AdjustModelUnitSystem(UnitSystem newUnitSystem, bool scale)
        {
            double factor = MetersPer(ModelUnitSystem) / MetersPer(newUnitSystem);
            ModelUnitSystem = newUnitSystem;
            if (!scale) return true;
            var objects = Objects.Concat(InstanceDefinitions.SelectMany(d => d.Objects)).ToList();
            foreach (Mesh mesh in objects.SelectMany(o => o.GetMeshes(MeshType.Any)).Distinct())
                mesh.Scale(factor);
            foreach (InstanceObject instance in objects.OfType<InstanceObject>())
            {
                var geometry = (InstanceReferenceGeometry)instance.Geometry;
                Transform t = geometry.Xform;
                t.M03 *= factor; t.M13 *= factor; t.M23 *= factor;
                geometry.Xform = t;
            }
            foreach (ViewInfo view in NamedViews)
            {
                Point3d p = view.Viewport.CameraLocation;
                view.Viewport.CameraLocation = new Point3d(p.X * factor, p.Y * factor, p.Z * factor);
            }
            return true;
        }

        private static double MetersPer(UnitSystem units)
        {
            switch (units)
            {
                case UnitSystem.Microns: return 1e-6;
                case UnitSystem.Millimeters: return 0.001;
                case UnitSystem.Centimeters: return 0.01;
                case UnitSystem.Kilometers: return 1000;
                case UnitSystem.Inches: return 0.0254;
                case UnitSystem.Feet: return 0.3048;
                default: return 1;
            }
        }
    }

    public class ObjectTable : List<RhinoObject>
    {
        private readonly RhinoDoc doc;

        internal ObjectTable(RhinoDoc doc) { this.doc = doc; }

        public new RhinoObject Add(RhinoObject obj)
        {
            obj.Document = doc;
            base.Add(obj);
            return obj;
        }
    }

    public class LayerTable : List<Layer>
    {
        public new int Add(Layer layer)
        {
            base.Add(layer);
            return Count - 1;
        }
    }

    public class MaterialTable : List<Material>
    {
        public new int Add(Material material)
        {
            material.Index = Count;
            base.Add(material);
            return material.Index;
        }
    }

    public class GroupTable : List<string>
    {
        public new int Add(string name)
        {
            base.Add(name);
            return Count - 1;
        }

        public string[] GroupNames(bool ignoreDeletedGroups) => ToArray();
    }

    public class InstanceDefinitionTable : List<InstanceDefinition>
    {
        private readonly RhinoDoc doc;

        internal InstanceDefinitionTable(RhinoDoc doc) { this.doc = doc; }

        public new InstanceDefinition Add(InstanceDefinition definition)
        {
            definition.Document = doc;
            foreach (RhinoObject o in definition.Objects) o.Document = doc;
            base.Add(definition);
            return definition;
        }
    }
}
