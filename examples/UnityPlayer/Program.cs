using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityPlayer
{
    /// <summary>
    /// The engine's part: the player. Usage:
    ///   UnityPlayer.exe --part=NAME [--frames=N] [--data-path=DIR] [the app's own arguments...]
    /// It starts the part, runs frames until the part is done or N frames have run, and prints what the scene holds.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var parts = typeof(Program).Assembly.GetTypes()
                .Where(t => typeof(IPart).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (IPart)Activator.CreateInstance(t)).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            var partName = Arg(args, "--part");
            if (partName == null || !parts.TryGetValue(partName, out var part))
            {
                Console.Error.WriteLine("usage: UnityPlayer.exe --part=NAME [--frames=N] [--data-path=DIR] [app arguments...]");
                Console.Error.WriteLine("parts: " + string.Join(", ", parts.Keys.OrderBy(k => k)));
                return 2;
            }
            var maxFrames = int.Parse(Arg(args, "--frames") ?? "5000");
            var dataPath = Arg(args, "--data-path");
            if (dataPath != null) Application.dataPath = System.IO.Path.GetFullPath(dataPath);

            PlayerLoop.Initialize();
            try
            {
                part.Start(args);
            }
            catch (Exception e) when (e is ArgumentException || e is System.IO.IOException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            var frame = 0;
            var done = false;
            while (!done && frame < maxFrames)
            {
                PlayerLoop.RunFrame();
                frame++;
                done = part.Update(frame);
                if (!done) System.Threading.Thread.Sleep(1);
            }
            Console.WriteLine(done
                ? string.Format("Part {0} done after {1} frames.", part.Name, frame)
                : string.Format("Part {0} not done after {1} frames.", part.Name, frame));
            PrintScene();
            return done ? 0 : 1;
        }

        public static string Arg(string[] args, string name)
        {
            var prefix = name + "=";
            return args.Where(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(prefix.Length)).LastOrDefault();
        }

        /// <summary>Prints the GameObject tree (at most 12 children shown per object), then counts of GameObjects, meshes and materials.</summary>
        public static void PrintScene()
        {
            var all = Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).ToList();
            Console.WriteLine("Scene:");
            foreach (var root in all.Where(g => g.transform.parent == null)) Print(root.transform, 1);
            var meshes = Object.FindObjectsOfType<MeshFilter>(true).Select(f => f.sharedMesh).Where(m => m != null).Distinct().ToList();
            var materials = Object.FindObjectsOfType<Renderer>(true).SelectMany(r => r.sharedMaterials).Where(m => m != null).Distinct().ToList();
            Console.WriteLine("GameObjects: {0} ({1} active), meshes: {2} ({3} vertices, {4} triangles), materials: {5}",
                all.Count, all.Count(g => g.activeInHierarchy), meshes.Count, meshes.Sum(m => m.vertexCount), meshes.Sum(m => m.triangles.Length / 3), materials.Count);
            foreach (var material in materials.Take(40))
            {
                Console.WriteLine("  material '{0}' shader '{1}' color {2}{3}", material.name, material.shader?.name, material.color,
                    material.mainTexture != null ? string.Format(" texture '{0}' {1}x{2}", material.mainTexture.name, material.mainTexture.width, material.mainTexture.height) : "");
            }
        }

        private static void Print(Transform t, int depth)
        {
            var go = t.gameObject;
            var line = new string(' ', depth * 2) + go.name + (go.activeSelf ? "" : " (inactive)");
            var components = go.GetComponents<Component>().Where(c => !(c is Transform)).Select(Describe).ToList();
            if (components.Count > 0) line += " [" + string.Join(", ", components) + "]";
            Console.WriteLine(line);
            var shown = 0;
            foreach (Transform child in t)
            {
                if (shown++ == 12)
                {
                    Console.WriteLine(new string(' ', depth * 2 + 2) + "... " + (t.childCount - 12) + " more");
                    break;
                }
                Print(child, depth + 1);
            }
        }

        private static string Describe(Component c)
        {
            switch (c)
            {
                case MeshFilter f when f.sharedMesh != null:
                    return string.Format("MeshFilter '{0}' {1} vertices, {2} sub-meshes", f.sharedMesh.name, f.sharedMesh.vertexCount, f.sharedMesh.subMeshCount);
                case Renderer r:
                    return string.Format("{0}{1} ({2})", c.GetType().Name, r.enabled ? "" : " disabled", string.Join(", ", r.sharedMaterials.Select(m => m == null ? "none" : m.name)));
                default:
                    return c.GetType().Name;
            }
        }
    }
}
