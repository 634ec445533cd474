using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelmeTor.FileStream;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
    /// <summary>
    /// Revit's part for the 002 add-in: opens a stand-in document, loads WelmeTor.Plugin.Revit.dll and runs its
    /// commands as Revit runs them from the ribbon (the ribbon itself is WPF, which Mono lacks).
    /// Usage: RevitHost.exe export|link|about|feedback|help [--view "3D view name"] [--close]
    /// (--view chooses the view in the view picker, --close closes the About dialog; else they wait for the user)
    /// With --integration it loads the 003/012 add-in WelmeTor.Integration.Revit.dll instead, starts it (its ribbon)
    /// and runs bridge|about|feedback|help; --save "file.welmetor" answers Bridge's save dialog.
    /// </summary>
    public static class Program
    {
        private static readonly AddInId AddInId = new AddInId(new Guid("6c1b1c4e-4f3a-4b8e-9a55-0d2f2c1f0a01"));

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: RevitHost.exe export|link|about|feedback|help [--view \"3D view name\"] [--close]");
                Console.WriteLine("       RevitHost.exe --integration bridge|about|feedback|help [--view \"3D view name\"] [--save \"file.welmetor\"] [--close]");
                return 2;
            }
            var view = args.SkipWhile(a => a != "--view").Skip(1).FirstOrDefault();
            var save = args.SkipWhile(a => a != "--save").Skip(1).FirstOrDefault();
            var integration = args.Contains("--integration");
            args = args.Where(a => a != "--integration").ToArray();
            var application = new RevitApplication();
            var workDirectory = Path.Combine(Path.GetTempPath(), "revithost");
            Directory.CreateDirectory(workDirectory);
            var document = SampleModel.Create(application, workDirectory);
            var uiApplication = new UIApplication(application) { ActiveUIDocument = new UIDocument(document), ActiveAddInId = AddInId };
            var addIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, integration ? "WelmeTor.Integration.Revit.dll" : "WelmeTor.Plugin.Revit.dll"));
            Console.WriteLine($"[host] opened {document.Title} ({new FilteredElementCollector(document).GetElementCount()} elements), add-in {addIn.GetName().Name} {addIn.GetName().Version}");
            if (integration && !IntegrationHost.Start(addIn)) return 1;

            int code;
            using (new DialogDriver(view, args.Contains("--close"), save))
            {
                switch (args[0])
                {
                    case "export":
                        code = Export(addIn, uiApplication);
                        break;
                    case "bridge":
                        code = IntegrationHost.Bridge(addIn, uiApplication, save);
                        break;
                    case "link":
                        var viewerWait = args.Select(a => a.StartsWith("--viewer-wait=") ? a.Substring(14) : null).LastOrDefault(a => a != null);
                        code = LiveLink(addIn, uiApplication, document, viewerWait == null ? 0 : int.Parse(viewerWait));
                        break;
                    case "about":
                    case "feedback":
                    case "help":
                        code = Run(addIn, char.ToUpper(args[0][0]) + args[0].Substring(1), uiApplication) == Result.Succeeded ? 0 : 1;
                        break;
                    default:
                        Console.WriteLine("unknown command " + args[0]);
                        code = 2;
                        break;
                }
            }
            // the add-in's progress dialog keeps a message loop on its own thread, as it does inside Revit
            Environment.Exit(code);
            return code;
        }

        /// <summary>Runs a command the way Revit does: a failure is reported, not thrown.</summary>
        public static Result Run(Assembly addIn, string name, UIApplication uiApplication)
        {
            var command = (IExternalCommand)Activator.CreateInstance(addIn.GetType(addIn.GetName().Name + ".Command." + name, true));
            var message = "";
            Result result;
            try
            {
                result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            }
            catch (Exception e)
            {
                Console.WriteLine($"[host] {name} failed: {e}");
                result = Result.Failed;
            }
            Console.WriteLine($"[host] {name}: {result}{(string.IsNullOrEmpty(message) ? "" : " " + message)}");
            return result;
        }

        private static int Export(Assembly addIn, UIApplication uiApplication)
        {
            var library = WelmeTor.Utils.DefaultData.ImportLibraryDirectoryInfo;
            var before = library.Exists ? library.GetDirectories().Select(d => d.FullName).ToList() : new List<string>();
            if (Run(addIn, "Export", uiApplication) != Result.Succeeded) return 1;
            library.Refresh();
            foreach (var directory in library.GetDirectories().Where(d => !before.Contains(d.FullName)))
                PrintResources(directory.FullName);
            return 0;
        }

        private static int LiveLink(Assembly addIn, UIApplication uiApplication, Document document, int viewerWaitSeconds)
        {
            if (Run(addIn, "Link", uiApplication) != Result.Succeeded) return 1;
            var directory = Path.Combine(WelmeTor.Utils.DefaultData.ImportLibraryDirectoryInfo.FullName, "live_link");
            PrintResources(directory);
            if (viewerWaitSeconds > 0) return LiveLinkWithViewer(addIn, uiApplication, document, directory, viewerWaitSeconds);

            // the viewer's side: a client on the same folder's pipe
            var received = new List<Batch>();
            var viewer = new PipeTransport(directory, (sender, batch) =>
            {
                lock (received) received.Add(batch);
                var transport = (Transport)sender;
                var found = batch.Ids.Count(id => transport.TryGet(id, out TriangleMeshInstance _) || transport.TryGet(id, out WelmeTor.BIM.BimData _) || transport.TryGet(id, out WelmeTor.FileStream.Material _));
                Console.WriteLine($"[viewer] batch {batch.Action}: {batch.Ids.Length} ids, {found} found in the resources");
            });
            viewer.StartClient();
            Thread.Sleep(500);

            var wall = new FilteredElementCollector(document).OfClass(typeof(Wall)).First();
            var door = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).First(e => e.LookupParameter("Mark") != null);
            using (var transaction = new Transaction(document, "Move a wall, renumber a door"))
            {
                transaction.Start();
                ElementTransformUtils.MoveElement(document, wall.Id, new XYZ(0, -2, 0));
                door.LookupParameter("Mark").Set("D1a");
                transaction.Commit();
            }
            Console.WriteLine($"[host] moved wall {wall.Id}, renumbered door {door.Id}");

            for (var i = 0; i < 100 && received.Count < 2; i++) Thread.Sleep(100);
            Thread.Sleep(1500);
            viewer.CloseClient();
            Run(addIn, "Link", uiApplication);
            lock (received) Console.WriteLine($"[viewer] {received.Count} batches received");
            return received.Count > 0 ? 0 : 1;
        }

        // --viewer-wait=SECONDS: the viewer is the app (UnityPlayer --part=Viewer --welmetor-live-link), which connects
        // to the pipe in that time; then the host moves the wall and renumbers the door, and gives the viewer as long again.
        private static int LiveLinkWithViewer(Assembly addIn, UIApplication uiApplication, Document document, string directory, int seconds)
        {
            Console.WriteLine($"[host] waiting {seconds} s for the viewer on {directory}");
            Thread.Sleep(seconds * 1000);
            var wall = new FilteredElementCollector(document).OfClass(typeof(Wall)).First();
            var door = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).First(e => e.LookupParameter("Mark") != null);
            using (var transaction = new Transaction(document, "Move a wall, renumber a door"))
            {
                transaction.Start();
                ElementTransformUtils.MoveElement(document, wall.Id, new XYZ(0, -2, 0));
                door.LookupParameter("Mark").Set("D1a");
                transaction.Commit();
            }
            Console.WriteLine($"[host] moved wall {wall.Id}, renumbered door {door.Id}");
            Thread.Sleep(seconds * 1000);
            Run(addIn, "Link", uiApplication);
            return 0;
        }

        private static void PrintResources(string directory)
        {
            using (var resources = new Resources(directory))
            {
                resources.TryGetAll(out IEnumerable<TriangleMeshInstance> instances);
                resources.TryGetAll(out IEnumerable<WelmeTor.FileStream.Material> materials);
                resources.TryGetAllBimData(out List<WelmeTor.BIM.BimData> bimData);
                var assets = Directory.Exists(Path.Combine(directory, Resources.ASSETS_FOLDER_NAME)) ? Directory.GetFiles(Path.Combine(directory, Resources.ASSETS_FOLDER_NAME)).Length : 0;
                Console.WriteLine($"[host] {directory}: {resources.TriangleMeshesCount} meshes, {instances.Count()} instances, {materials.Count()} materials ({string.Join(", ", materials.Select(m => m.Name))}), {assets} textures");
                Console.WriteLine($"[host]   BIM data: {string.Join(", ", bimData.GroupBy(b => b.Type).Select(g => $"{g.Count()} {g.Key}"))}");
            }
        }
    }
}
