/*
 * Implements the statistics verb, which opens a project, loads its geometry and prints one
 * comma-separated row per mesh instance to standard output. It returns 0 after printing, and 1 if
 * the path is empty or missing or if the project or its geometry cannot be opened.
 */
using System;
using System.IO;
using System.Linq;
using WelmeTor.Format;
using CommandLine;

namespace WelmeTor.Format.Cli
{
    [Verb("statistics", HelpText = "Show statistics of WelmeTor project.")]
    class StatisticsOptions : IVerbOptions
    {
        [Value(0, Required = true, HelpText = "Input WelmeTor Project.")]
        public string InputProject { get; set; }

        #region IVerbOptions Implementation

        public int Consume()
        {
            if (string.IsNullOrEmpty(this.InputProject))
            {
                Console.Error.WriteLine("Input project does not exist.");
                return 1;
            }

            this.InputProject = Path.GetFullPath(this.InputProject);
            if(!Directory.Exists(InputProject))
            {
                Console.Error.WriteLine("Input project does not exist.");
                return 1;
            }

            Error error = WelmeTor.Open(new DirectoryInfo(this.InputProject), out WelmeTor input);
            if (error != null)
            {
                Console.Error.WriteLine(error.ToString());
                return 1;
            }

            error = input.GetGeometry(out Resources.Geometry.Document docs);
            if (error != null)
            {
                // The project is closed before returning on a geometry error.
                input.Close();
                Console.Error.WriteLine(error.ToString());
                return 1;
            }

            {
                Console.WriteLine("MeshID, Category, VertexCount, FaceCount, GroupID");

                // Rows are per instance, not per mesh, so a mesh with three instances repeats its
                // mesh data three times and a mesh with no instances prints no row.
                for(int i = 0; i < docs.Meshes.Count; ++i)
                {
                    foreach (var instance in docs.Meshes[i].Instances)
                    {
                        // FaceCount sums the face-list lengths over all materials, e.g. 10 faces
                        // in one material and 4 in another give 14.
                        Console.WriteLine(i.ToString() + ", " +
                            docs.Meshes[i].Category + ", " +
                            docs.Meshes[i].Vertices.Count.ToString() + ", " +
                            docs.Meshes[i].FacesByMaterial.Sum(t => t.Value.Count).ToString() + ", " +
                            instance.GroupId.ToString()
                            );
                    }
                }                
            }

            return 0;
        }       

        #endregion IVerbOptions Implementation
    }
}
