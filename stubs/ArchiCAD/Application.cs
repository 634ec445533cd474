// Stand-in for ArchiCAD's running application in the ArchiCAD .NET wrapper: the opened project and its 3D model.
using System;
using System.Collections.Generic;

namespace ArchiCAD
{
    public class Application
    {
        /// <summary>Path of the opened .pln project; null or empty while the project has not been saved.</summary>
        public string OpenedProjectPath { get; set; }

        /// <summary>The ArchiCAD version the add-on runs in.</summary>
        public string Version { get; set; } = "21";

        public MainWindow MainWindow { get; } = new MainWindow();

        public List<Element> Elements { get; } = new List<Element>();

        /// <summary>
        /// ArchiCAD's "Save as 3D" of the visible 3D model: writes the visible elements to a .3ds or .3mf file, telling
        /// progress after each element; stops when cancel returns true.
        /// </summary>
        public bool Save3D(string fileName, bool as3mf, Action<double> progress, Func<bool> cancel)
        {
            List<Element> visible = Elements.FindAll(e => e.IsVisibleIn3D);
            bool saved = ModelExporter.Write(visible, fileName, as3mf, progress, cancel);
            Console.WriteLine(saved ? "ArchiCAD saved " + visible.Count + " elements to " + fileName : "ArchiCAD: saving " + fileName + " was cancelled");
            return saved;
        }
    }
}
