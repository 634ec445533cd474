using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
    /// <summary>
    /// The document the host opens: two levels with walls, doors and a light, three materials (one textured),
    /// parameters, grids, a linked site model and two 3D views. Lengths are in feet, as in Revit.
    /// </summary>
    public static class SampleModel
    {
        public static Document Create(RevitApplication application, string directory)
        {
            var document = new Document(application, Path.Combine(directory, "Sample House.rvt"));
            document.ActiveProjectLocation.SiteLocation.Latitude = 0.8267;
            document.ActiveProjectLocation.SiteLocation.Longitude = 0.0411;
            document.ActiveProjectLocation.SetProjectPosition(XYZ.Zero, new ProjectPosition(10, 20, 0, 0.1));

            var level1 = Level.Create(document, 0);
            level1.Name = "Level 1";
            var level2 = Level.Create(document, 10);
            level2.Name = "Level 2";
            Grid.Create(document, Line.CreateBound(new XYZ(0, -5, 0), new XYZ(0, 25, 0))).Name = "A";
            Grid.Create(document, Line.CreateBound(new XYZ(-5, 0, 0), new XYZ(35, 0, 0))).Name = "1";

            var concrete = CreateMaterial(document, "Concrete", new Color(160, 160, 160), null);
            var brick = CreateMaterial(document, "Brick", new Color(170, 60, 40), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "brick.png"));
            var wood = CreateMaterial(document, "Wood", new Color(140, 90, 50), null);

            // level 1: four walls around a 30 x 20 ft room; level 2: two walls
            AddWall(document, level1, brick, new XYZ(0, 0, 0), new XYZ(30, 0.5, 10), "North");
            AddWall(document, level1, brick, new XYZ(0, 19.5, 0), new XYZ(30, 20, 10), "South");
            AddWall(document, level1, concrete, new XYZ(0, 0.5, 0), new XYZ(0.5, 19.5, 10), "West");
            AddWall(document, level1, concrete, new XYZ(29.5, 0.5, 0), new XYZ(30, 19.5, 10), "East");
            AddWall(document, level2, concrete, new XYZ(0, 0, 10), new XYZ(30, 0.5, 20), "North upper");
            AddWall(document, level2, concrete, new XYZ(0, 19.5, 10), new XYZ(30, 20, 20), "South upper");

            var door = new FamilySymbol(document, "Single Door 36\" x 84\"") { FamilyName = "Single Door", Category = Category.GetCategory(document, BuiltInCategory.OST_Doors) };
            door.Geometry = Box(new XYZ(-1.5, -0.1, 0), new XYZ(1.5, 0.1, 7), wood);
            AddDoor(document, level1, door, new XYZ(8, 0.25, 0), "D1");
            AddDoor(document, level1, door, new XYZ(22, 0.25, 0), "D2");
            AddDoor(document, level2, door, new XYZ(15, 19.75, 10), "D3");

            var lamp = new FamilySymbol(document, "Ceiling Light") { FamilyName = "Ceiling Light", Category = Category.GetCategory(document, BuiltInCategory.OST_LightingFixtures) };
            lamp.Geometry = Box(new XYZ(-0.5, -0.5, -0.2), new XYZ(0.5, 0.5, 0), concrete);
            new FamilyInstance(document, lamp, Transform.CreateTranslation(new XYZ(15, 10, 9.8))) { LevelId = level1.Id };

            var site = new Document(application, Path.Combine(directory, "Site.rvt"));
            var ground = CreateMaterial(site, "Grass", new Color(60, 140, 50), null);
            new Element(site) { Name = "Terrain", Category = Category.GetCategory(site, BuiltInCategory.OST_Floors), Geometry = Box(new XYZ(-20, -20, -1), new XYZ(50, 40, 0), ground) };
            new RevitLinkInstance(document, site, Transform.Identity);

            var view = View3D.CreateIsometric(document, ElementId.InvalidElementId);
            var upper = View3D.CreateIsometric(document, ElementId.InvalidElementId);
            upper.Name = "Level 2 only";
            upper.SetSectionBox(new BoundingBoxXYZ { Min = new XYZ(-1, -1, 10.5), Max = new XYZ(31, 21, 21) });
            document.ActiveView = view;
            return document;
        }

        private static ElementId CreateMaterial(Document document, string name, Color color, string texture)
        {
            var material = (Material)document.GetElement(Material.Create(document, name));
            material.Color = color;
            var asset = new Asset(name, "Stand-in Material Library");
            asset.Add(new AssetPropertyString("BaseSchema", "GenericSchema"));
            var diffuse = new AssetPropertyDoubleArray4d("generic_diffuse", color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0, 1);
            if (texture != null)
            {
                var bitmap = new Asset("UnifiedBitmapSchema");
                bitmap.Add(new AssetPropertyString("unifiedbitmap_Bitmap", texture));
                bitmap.Add(new AssetPropertyDistance("unifiedbitmap_RealWorldScaleX", 4, DisplayUnitType.DUT_DECIMAL_FEET));
                bitmap.Add(new AssetPropertyDistance("unifiedbitmap_RealWorldScaleY", 4, DisplayUnitType.DUT_DECIMAL_FEET));
                bitmap.Add(new AssetPropertyDistance("unifiedbitmap_RealWorldOffsetX", 0, DisplayUnitType.DUT_DECIMAL_FEET));
                bitmap.Add(new AssetPropertyDistance("unifiedbitmap_RealWorldOffsetY", 0, DisplayUnitType.DUT_DECIMAL_FEET));
                bitmap.Add(new AssetPropertyDouble("unifiedbitmap_WAngle", 0));
                bitmap.Add(new AssetPropertyDouble("unifiedbitmap_RGBAmount", 1));
                diffuse.AddConnectedAsset(bitmap);
            }
            asset.Add(diffuse);
            asset.Add(new AssetPropertyDouble("generic_transparency", 0));
            asset.Add(new AssetPropertyDouble("generic_glossiness", 0.3));
            asset.Add(new AssetPropertyDouble("generic_reflectivity_at_0deg", 0.05));
            material.AppearanceAssetId = AppearanceAssetElement.Create(document, name, asset).Id;
            return material.Id;
        }

        private static void AddWall(Document document, Level level, ElementId material, XYZ min, XYZ max, string comments)
        {
            var wall = new Wall(document) { Name = "Basic Wall", LevelId = level.Id, Geometry = Box(min, max, material) };
            new Parameter(wall, "Comments", BuiltInParameterGroup.PG_IDENTITY_DATA, ParameterType.Text, StorageType.String).Set(comments);
            new Parameter(wall, "Unconnected Height", BuiltInParameterGroup.PG_CONSTRAINTS, ParameterType.Length, StorageType.Double).Set(max.Z - min.Z);
            new Parameter(wall, "Structural", BuiltInParameterGroup.PG_CONSTRUCTION, ParameterType.YesNo, StorageType.Integer).Set(1);
            new Parameter(wall, "Structural Material", BuiltInParameterGroup.PG_MATERIALS, ParameterType.Material, StorageType.ElementId).Set(material);
        }

        private static void AddDoor(Document document, Level level, FamilySymbol symbol, XYZ position, string mark)
        {
            var door = new FamilyInstance(document, symbol, Transform.CreateTranslation(position)) { LevelId = level.Id };
            new Parameter(door, "Mark", BuiltInParameterGroup.PG_IDENTITY_DATA, ParameterType.Text, StorageType.String).Set(mark);
        }

        /// <summary>A box as six faces of two triangles, with a normal at each point and UVs in feet.</summary>
        public static GeometryElement Box(XYZ min, XYZ max, ElementId material)
        {
            var faces = new List<Face>();
            void Quad(XYZ origin, XYZ u, XYZ v, XYZ normal)
            {
                var points = new List<XYZ> { origin, origin + u, origin + u + v, origin + v };
                var uvs = new List<UV> { new UV(0, 0), new UV(u.GetLength(), 0), new UV(u.GetLength(), v.GetLength()), new UV(0, v.GetLength()) };
                var facets = new List<PolymeshFacet> { new PolymeshFacet(0, 1, 2), new PolymeshFacet(0, 2, 3) };
                faces.Add(new Face(material, new PolymeshTopology(points, new List<XYZ> { normal, normal, normal, normal }, uvs, facets, DistributionOfNormals.AtEachPoint)));
            }
            var dx = new XYZ(max.X - min.X, 0, 0);
            var dy = new XYZ(0, max.Y - min.Y, 0);
            var dz = new XYZ(0, 0, max.Z - min.Z);
            Quad(min, dy, dx, -XYZ.BasisZ);
            Quad(min + dz, dx, dy, XYZ.BasisZ);
            Quad(min, dx, dz, -XYZ.BasisY);
            Quad(min + dy, dz, dx, XYZ.BasisY);
            Quad(min, dz, dy, -XYZ.BasisX);
            Quad(min + dx, dy, dz, XYZ.BasisX);
            var geometry = new GeometryElement();
            geometry.Add(new Solid(faces));
            return geometry;
        }
    }
}
