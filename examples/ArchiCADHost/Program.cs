// The ArchiCAD host's part: registers the WelmeTor add-on as ArchiCAD does when it loads it (the COM register
// function), opens a small project (two walls and a slab) and runs the add-on's menu commands: WelmeTor (the
// view picker, the Exporting form, the 3D file) and License Information (the activation check).
// Usage: ArchiCADHost.exe [project.pln]   (no project: an unsaved model, exported to a temporary file)
using System;
using System.IO;
using System.Windows.Forms;
using ArchiCAD;
using WelmeTor.Examples;
using Commands = OnlyVisibleGeometryTo3DS.MenuCommands;

namespace WelmeTor.Examples.ArchiCADHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            OpenProject(args.Length > 0 ? Path.GetFullPath(args[0]) : null);
            LoadAddOn();
            using (new DialogUser())
            {
                RunCommand(Commands.WelmeTor);
                RunCommand(Commands.License);
            }
            return 0;
        }

        /// <summary>Opens a project of two walls and a slab; a null path leaves it unsaved.</summary>
        public static void OpenProject(string projectPath)
        {
            ArchiCAD.Application app = Registry.GetApplication();
            app.OpenedProjectPath = projectPath;
            app.Elements.Clear();
            app.Elements.Add(Box("Wall 1", 0, 0, 0, 5, 0.3f, 3));
            app.Elements.Add(Box("Wall 2", 0, 0, 0, 0.3f, 4, 3));
            app.Elements.Add(Box("Slab", 0, 0, -0.2f, 5, 4, 0));
            app.Elements.Add(new Element { Name = "Hidden zone", IsVisibleIn3D = false });
            Console.WriteLine("Project: " + (projectPath ?? "(not saved)") + ", " + app.Elements.Count + " elements");
        }

        /// <summary>What ArchiCAD does when it loads the add-on: calls its COM register function.</summary>
        public static void LoadAddOn()
        {
            ArchiCAD.WelmeTorCommand.RegisterFunction(typeof(ArchiCAD.WelmeTorCommand));
            foreach (var command in Registry.Commands)
                Console.WriteLine("Registered command " + command.Key + ": " + command.Value.Name);
            foreach (var menu in Registry.Menus)
                Console.WriteLine("Registered menu " + menu.Key + ": " + menu.Value.Name + " (" + menu.Value.Prompt + ")");
        }

        /// <summary>A click on the command's menu item.</summary>
        public static void RunCommand(Commands command)
        {
            Console.WriteLine("Menu: " + Registry.Commands[(int)command].Name);
            Registry.InvokeCommand((int)command);
        }

        private static Element Box(string name, float x0, float y0, float z0, float x1, float y1, float z1)
        {
            var box = new Element { Name = name };
            for (int i = 0; i < 8; i++)
                box.Vertices.Add(new[] { (i & 1) == 0 ? x0 : x1, (i & 2) == 0 ? y0 : y1, (i & 4) == 0 ? z0 : z1 });
            int[][] quads = { new[] { 0, 1, 3, 2 }, new[] { 4, 6, 7, 5 }, new[] { 0, 4, 5, 1 }, new[] { 2, 3, 7, 6 }, new[] { 0, 2, 6, 4 }, new[] { 1, 5, 7, 3 } };
            foreach (int[] q in quads)
            {
                box.Triangles.Add(new[] { q[0], q[1], q[2] });
                box.Triangles.Add(new[] { q[0], q[2], q[3] });
            }
            return box;
        }
    }
}
