/*
 * Writes three cache files into the document's containing directory. LayerLookUp.vrc.cache is
 * written only when LayerLookUpWriter.Process returns true. UnityOptimizer.vrc.cache is written
 * through CacheWriter, and its size is stored as "CacheSize" meta. VertexLookUp.vrc.cache is
 * written last, after the main cache write has run.
 */
using System;
using System.IO;

using WelmeTor.Format.Optimizer.Cache;
using WelmeTor.Format.Optimizer.Meta;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;


namespace WelmeTor.Format.Optimizer
{
    public class UnityOptimizer
    {
        private readonly WelmeTor _welmetor;

        public UnityOptimizer(WelmeTor welmetor)
        {
            _welmetor = welmetor;
        }

        public void Optimise()
        {
            bool isLayerProcessed = LayerLookUpWriter.Process(_welmetor);

            if (isLayerProcessed)
            {
                // FileMode.Create replaces any existing file.
                using (BinaryWriter binaryWriter = new BinaryWriter(File.Open(Path.Combine(_welmetor.ContainingDirectory.FullName, "LayerLookUp.vrc.cache"), FileMode.Create, FileAccess.Write)))
                {
                    LayerLookUpWriter.Write(binaryWriter);
                }
            }

            try
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(File.Open(Path.Combine(_welmetor.ContainingDirectory.FullName, "UnityOptimizer.vrc.cache"), FileMode.Create, FileAccess.Write)))
                {
                    CacheWriter cacheWriter = new CacheWriter(binaryWriter);
                    cacheWriter.Write(_welmetor);

                    // Track the cache size
                    _welmetor.AddMeta("CacheSize", (new FileInfo(Path.Combine(_welmetor.ContainingDirectory.FullName, "UnityOptimizer.vrc.cache")).Length));
                }
            }
            catch (Exception e)
            {
                // A failed main cache write is logged, not rethrown, so the vertex lookup file is
                // still written.
                Console.WriteLine("Write UnityOptimizer.vrc.cache fail. " + e.ToString());
            }

            // Outside the try, so a failure here propagates to the caller.
            using (BinaryWriter binaryWriter = new BinaryWriter(File.Open(Path.Combine(_welmetor.ContainingDirectory.FullName, "VertexLookUp.vrc.cache"), FileMode.Create, FileAccess.Write)))
            {
                VertexLookUp.Write(binaryWriter);
            }
        }
    }
}
