// The Navisworks host's part: opens a small office document (millimetres, Z up) with a wall, two instances of one
// column, a hidden item, a room, a roof above a section plane, saved viewpoints and property categories; loads the
// WelmeTor plug-in and runs its ribbon commands as Navisworks does: Export, Feedback, About.
// Usage: NavisworksHost.exe [Export|Feedback|About ...]   (no argument: all three)
using System;
using System.IO;
using System.Linq;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop.ComApi;
using Autodesk.Navisworks.Api.Plugins;
using WelmeTor.Examples;
using NavisApplication = Autodesk.Navisworks.Api.Application;
using WelmeTorPlugin = WelmeTor.Integration.Navisworks.Application;

namespace WelmeTor.Examples.NavisworksHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            NavisApplication.ActiveDocument = OpenOffice();
            var plugin = new WelmeTorPlugin();
            using (new DialogUser())
                foreach (string command in args.Length > 0 ? args : RibbonCommands())
                    RunCommand(plugin, command);
            Environment.Exit(0);
            return 0;
        }

        /// <summary>What Navisworks reads from the plug-in's attributes to build its ribbon tab: the command ids.</summary>
        public static string[] RibbonCommands()
        {
            var plugin = (PluginAttribute)Attribute.GetCustomAttribute(typeof(WelmeTorPlugin), typeof(PluginAttribute));
            var commands = (CommandAttribute[])Attribute.GetCustomAttributes(typeof(WelmeTorPlugin), typeof(CommandAttribute));
            Console.WriteLine("Plug-in " + plugin.Name + " (" + plugin.DeveloperId + "), ribbon tab " + plugin.DisplayName + ":");
            foreach (CommandAttribute command in commands)
                Console.WriteLine("  " + command.Id + ": " + command.ToolTip);
            return commands.Select(c => c.Id).ToArray();
        }

        /// <summary>A ribbon button's click: Navisworks calls the plug-in's command handler and reports a failure.</summary>
        public static int RunCommand(WelmeTorPlugin plugin, string command)
        {
            Console.WriteLine("Ribbon: WelmeTor > " + command);
            try
            {
                int result = plugin.ExecuteCommand(command);
                if (command == "Export")
                    Console.WriteLine("Export finished; newest project: " + NewestProject());
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("Navisworks: the command " + command + " failed: " + e.GetType().Name + ": " + e.Message
                    + (e is System.ComponentModel.Win32Exception ? " (it asked the system to open a web page; no program here opens one)" : ""));
                return -1;
            }
        }

        /// <summary>The newest project folder in the WelmeTor library.</summary>
        public static string NewestProject()
        {
            var library = WelmeTor.Format.WelmeTor.LibraryDirectoryInfo;
            return library.Exists ? library.GetDirectories().OrderBy(d => d.CreationTimeUtc).Select(d => d.FullName).LastOrDefault() : null;
        }

        public static Document OpenOffice()
        {
            var doc = new Document { Title = "Office", Units = Units.Millimeters };
            var root = new ModelItem("Office.nwd", "File");
            doc.Models.Add(new Model(root));
            var level = root.AddChild(new ModelItem("Level 1", "Layer") { IsLayer = true });

            var wall = level.AddChild(new ModelItem("Basic Wall", "Walls") { IsComposite = true, InstanceGuid = new Guid("6d1c0a8e-4f0b-4c1e-9d55-000000001001") });
            wall.PropertyCategories.Add(Category("Element ID", "Value", VariantData.FromDisplayString("1001")));
            wall.PropertyCategories.Add(Category("Element", "Width", VariantData.FromDoubleLength(0.2)));
            var wallSolid = wall.AddChild(new ModelItem("Solid", "Solid"));
            wallSolid.PropertyCategories.Add(Category("Item", "Layer", VariantData.FromDisplayString("Level 1")));
            wallSolid.PropertyCategories.Add(Category("Material", "Name", VariantData.FromDisplayString("Concrete")));
            Box(wallSolid, Translation(0, 0, 0), 4000, 200, 3000, Appearance(0.7f, 0.7f, 0.7f));

            for (int i = 0; i < 2; i++)
            {
                var column = level.AddChild(new ModelItem("Column", "Structural Columns") { IsInsert = true, InstanceGuid = new Guid("6d1c0a8e-4f0b-4c1e-9d55-00000000200" + i) });
                column.PropertyCategories.Add(Category("Element", "Mark", VariantData.FromInt32(i + 1)));
                var body = column.AddChild(new ModelItem("Body", "Solid"));
                if (i == 0) Box(body, Translation(500, 1000, 0), 300, 300, 3000, Appearance(0.2f, 0.3f, 0.8f));
                else
                {
                    body.ShareGeometryWith(level.Children.First(c => c.DisplayName == "Column").Children.First());
                    new InwOaFragment3(body, Translation(3000, 1000, 0), Appearance(0.2f, 0.3f, 0.8f));
                }
            }

            var hidden = level.AddChild(new ModelItem("Furniture", "Generic") { IsHidden = true });
            Box(hidden, Translation(1000, 1000, 0), 500, 500, 700, Appearance(0.5f, 0.3f, 0.1f));
            var room = level.AddChild(new ModelItem("Rooms", "Rooms"));
            Box(room, Translation(0, 0, 0), 4000, 4000, 3000, Appearance(1, 1, 1));
            var roof = level.AddChild(new ModelItem("Roof", "Roofs") { InstanceGuid = new Guid("6d1c0a8e-4f0b-4c1e-9d55-000000003001") });
            Box(roof, Translation(0, 0, 6000), 4000, 4000, 200, Appearance(0.6f, 0.1f, 0.1f));

            // A section plane at 5 m keeps what lies below it.
            doc.ActiveView.ClippingPlanes = "{\"Type\":\"ClipPlaneSet\",\"Version\":1,\"Planes\":[{\"Type\":\"ClipPlane\",\"Version\":1,\"Normal\":[0,0,-1],\"Distance\":-5000,\"Enabled\":true}],\"Linked\":false,\"Enabled\":true}";

            var views = new FolderItem("Views");
            var entrance = new SavedViewpoint("Entrance", new Viewpoint(new Point3D(2000, -5000, 1700), Rotation3D.CreateFromEulerAngles(Math.PI / 2, 0, 0)));
            views.Children.Add(entrance);
            views.Children.Add(new SavedViewpoint("Top", new Viewpoint(new Point3D(2000, 2000, 20000), new Rotation3D(0, 0, 0, 1))));
            doc.SavedViewpoints.Value.Add(views);
            doc.SavedViewpoints.Value.Add(new SavedViewpoint("Overview", new Viewpoint(new Point3D(-8000, -8000, 8000), Rotation3D.CreateFromEulerAngles(Math.PI / 3, 0, -Math.PI / 4))));
            doc.SavedViewpoints.CurrentSavedViewpoint = entrance;
            return doc;
        }

        private static PropertyCategory Category(string category, string property, VariantData value)
        {
            var c = new PropertyCategory(category);
            c.Properties.Add(new DataProperty(property, value));
            return c;
        }

        private static double[] Translation(double x, double y, double z)
        {
            return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1 };
        }

        private static float[] Appearance(float r, float g, float b)
        {
            return new[] { r * 0.2f, g * 0.2f, b * 0.2f, r, g, b, 0.1f, 0.1f, 0.1f, 0, 0, 0, 0.2f, 0 };
        }

        /// <summary>A box from the origin to (dx, dy, dz), four vertices with their normal and UV on each side.</summary>
        private static void Box(ModelItem item, double[] localToWorld, float dx, float dy, float dz, float[] appearance)
        {
            var fragment = new InwOaFragment3(item, localToWorld, appearance);
            for (int axis = 0; axis < 3; axis++)
                for (int side = 0; side < 2; side++)
                {
                    var n = new float[3];
                    n[axis] = side == 0 ? -1 : 1;
                    int u = (axis + 1) % 3, v = (axis + 2) % 3;
                    var size = new[] { dx, dy, dz };
                    int first = -1;
                    for (int k = 0; k < 4; k++)
                    {
                        var p = new float[3];
                        p[axis] = side * size[axis];
                        p[u] = (k == 1 || k == 2) ? size[u] : 0;
                        p[v] = k >= 2 ? size[v] : 0;
                        int index = fragment.AddVertex(p, n, new float[] { p[u] / 1000, p[v] / 1000 });
                        if (first < 0) first = index;
                    }
                    fragment.AddTriangle(first, first + 1, first + 2);
                    fragment.AddTriangle(first, first + 2, first + 3);
                }
        }
    }
}
