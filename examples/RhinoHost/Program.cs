// The Rhino host's part: opens a small house model (millimetres) with meshes on layers, materials (one with a
// texture), a render material, a chair block placed twice, a group and named views; loads the WelmeTor plug-in as
// Rhino loads a .rhp and runs its WelmeTorExport command.
// Usage: RhinoHost.exe [folder]   (the folder the model and its texture are saved in; default: a temporary folder)
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;
using WelmeTor.Examples;

namespace WelmeTor.Examples.RhinoHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string folder = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "rhino-house");
            RhinoDoc.ActiveDoc = OpenHouse(folder);
            LoadPlugIn();
            Result result;
            using (new DialogUser())
                result = RhinoApp.RunCommand("WelmeTorExport");
            Console.WriteLine("WelmeTorExport: " + result + "; newest project: " + NewestProject());
            Environment.Exit(result == Result.Success ? 0 : 1);
            return 0;
        }

        public static void LoadPlugIn()
        {
            RhinoApp.LoadPlugIn(typeof(WelmeTor.WelmeTorExportPlugin).Assembly);
        }

        /// <summary>The newest project folder in the WelmeTor library.</summary>
        public static string NewestProject()
        {
            var library = WelmeTor.Format.WelmeTor.LibraryDirectoryInfo;
            return library.Exists ? library.GetDirectories().OrderBy(d => d.CreationTimeUtc).Select(d => d.FullName).LastOrDefault() : null;
        }

        public static RhinoDoc OpenHouse(string folder)
        {
            Directory.CreateDirectory(folder);
            string texture = Path.Combine(folder, "brick.png");
            using (var bitmap = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.Firebrick);
                bitmap.Save(texture, ImageFormat.Png);
            }

            var doc = new RhinoDoc { Name = "House.3dm", Path = Path.Combine(folder, "House.3dm"), ModelUnitSystem = UnitSystem.Millimeters };
            var brick = new Material { Name = "Brick", DiffuseColor = Color.Firebrick };
            brick.SetTexture(new Texture { FileReference = new FileReference(texture) });
            brick.SetTexture(new Texture { TextureType = TextureType.Bump, FileReference = new FileReference(Path.Combine(folder, "missing-bump.png")) });
            doc.Materials.Add(brick);
            doc.Materials.Add(new Material { Name = "Glass", DiffuseColor = Color.LightBlue, Transparency = 0.6 });
            doc.RenderMaterials.Add(new RenderMaterial("Oak", new Material { Name = "Oak", DiffuseColor = Color.BurlyWood }));

            doc.Layers.Add(new Layer { Name = "Walls", Color = Color.Firebrick, RenderMaterialIndex = 0 });
            doc.Layers.Add(new Layer { Name = "Furniture", Color = Color.Gray });
            int openings = doc.Groups.Add("Openings");

            var wallAttributes = new ObjectAttributes { Name = "South wall", LayerIndex = 0 };
            wallAttributes.SetUserString("FireRating", "EI60");
            wallAttributes.UserDictionary["Thickness"] = 200;
            doc.Objects.Add(new RhinoObject(Box(0, 0, 0, 5000, 200, 3000, quads: true), wallAttributes));

            var windowAttributes = new ObjectAttributes { Name = "Window", LayerIndex = 0, MaterialIndex = 1 };
            windowAttributes.AddToGroup(openings);
            windowAttributes.UserData.Add(new Rhino.DocObjects.Custom.UserData("Glazing: double"));
            doc.Objects.Add(new RhinoObject(Box(1000, -10, 1000, 2200, 210, 2200, quads: false), windowAttributes));

            var chair = new InstanceDefinition("Chair");
            chair.Objects.Add(new RhinoObject(Box(0, 0, 0, 450, 450, 900, quads: true), new ObjectAttributes { LayerIndex = 1 }));
            doc.InstanceDefinitions.Add(chair);
            doc.Objects.Add(new InstanceObject(chair, Transform.Translation(1000, 1500, 0), new ObjectAttributes { Name = "Chair 1", LayerIndex = 1 }));
            doc.Objects.Add(new InstanceObject(chair, Transform.Translation(2500, 1500, 0) * Transform.Rotation(Math.PI / 2, new Vector3d(0, 0, 1)), new ObjectAttributes { Name = "Chair 2", LayerIndex = 1 }));

            doc.NamedViews.Add(View("Front", new Point3d(2500, -8000, 1600), new Vector3d(0, 1, 0)));
            doc.NamedViews.Add(View("Top", new Point3d(2500, 1500, 15000), new Vector3d(0, 0, -1), new Vector3d(0, 1, 0)));
            RhinoApp.CommandLineOut.WriteLine("Successfully read file \"" + doc.Path + "\"");
            return doc;
        }

        private static ViewInfo View(string name, Point3d location, Vector3d direction, Vector3d? up = null)
        {
            var view = new ViewInfo { Name = name };
            view.Viewport.CameraLocation = location;
            view.Viewport.CameraDirection = direction;
            view.Viewport.CameraUp = up ?? new Vector3d(0, 0, 1);
            return view;
        }

        /// <summary>A box with a normal and UV per vertex, its sides as quads or as triangles.</summary>
        private static Mesh Box(float x0, float y0, float z0, float x1, float y1, float z1, bool quads)
        {
            var mesh = new Mesh();
            float[] lo = { x0, y0, z0 }, hi = { x1, y1, z1 };
            for (int axis = 0; axis < 3; axis++)
                for (int side = 0; side < 2; side++)
                {
                    int u = (axis + 1) % 3, v = (axis + 2) % 3, first = mesh.Vertices.Count;
                    for (int k = 0; k < 4; k++)
                    {
                        var p = new float[3];
                        p[axis] = side == 0 ? lo[axis] : hi[axis];
                        p[u] = (k == 1 || k == 2) ? hi[u] : lo[u];
                        p[v] = k >= 2 ? hi[v] : lo[v];
                        var n = new float[3];
                        n[axis] = side == 0 ? -1 : 1;
                        mesh.Vertices.Add(new Point3f(p[0], p[1], p[2]));
                        mesh.Normals.Add(new Vector3f(n[0], n[1], n[2]));
                        mesh.TextureCoordinates.Add(new Point2f((k == 1 || k == 2) ? 1 : 0, k >= 2 ? 1 : 0));
                    }
                    if (quads) mesh.AddQuad(first, first + 1, first + 2, first + 3);
                    else
                    {
                        mesh.AddTriangle(first, first + 1, first + 2);
                        mesh.AddTriangle(first, first + 2, first + 3);
                    }
                }
            return mesh;
        }
    }
}
