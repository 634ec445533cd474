using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ionic.Zip;

namespace RevitHost
{
    /// <summary>
    /// Revit's part for the 003/012 add-in (WelmeTor.Integration.Revit): its start, as Revit starts an add-in
    /// (OnStartup builds the ribbon), and its Bridge command, whose .welmetor file it lists.
    /// </summary>
    public static class IntegrationHost
    {
        /// <summary>
        /// Calls OnStartup on every concrete IExternalApplication in the add-in, in type order. The
        /// first result other than Succeeded returns false, and the ribbon is then not listed.
        /// </summary>
        public static bool Start(Assembly addIn)
        {
            var controlled = new UIControlledApplication();
            foreach (var type in addIn.GetTypes().Where(t => typeof(IExternalApplication).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var result = ((IExternalApplication)Activator.CreateInstance(type)).OnStartup(controlled);
                Console.WriteLine($"[host] {type.FullName}.OnStartup: {result}");
                if (result != Result.Succeeded) return false;
            }
            // the buttons' images are typed by the framework's PresentationCore, which the stand-in replaces when run
            var largeImage = typeof(RibbonButton).GetProperty("LargeImage");
            // A button whose image is not a BitmapImage prints 0 bytes; one without contextual
            // help prints an empty help path.
            foreach (var tab in controlled.GetRibbonTabNames())
                foreach (var panel in controlled.GetRibbonPanels(tab))
                    foreach (var button in panel.GetItems().OfType<PushButton>())
                        Console.WriteLine($"[ribbon] {tab} / {panel.Name} / {button.ItemText.Trim()}: {button.ClassName}" +
                                          $" (image {(largeImage.GetValue(button) as System.Windows.Media.Imaging.BitmapImage)?.Bytes.Length ?? 0} bytes, help {button.GetContextualHelp()?.HelpPath}) {button.ToolTip}");
            return true;
        }

        /// <summary>
        /// Exit code: 1 when the command does not succeed, otherwise 0. The saved .welmetor file is
        /// read as a zip archive and its files are listed; directory entries are skipped.
        /// </summary>
        public static int Bridge(Assembly addIn, UIApplication uiApplication, string save)
        {
            if (Program.Run(addIn, "Bridge", uiApplication) != Result.Succeeded) return 1;
            if (save == null) return 0;
            using (var zip = ZipFile.Read(save))
                foreach (var entry in zip.Entries.Where(e => !e.IsDirectory))
                    Console.WriteLine($"[host] {save}: {entry.FileName} ({entry.UncompressedSize} bytes)");
            return 0;
        }
    }
}
