/*
 * Writes the cache header (executing assembly version and a local timestamp), then document
 * metadata. WriteDocumentMeta takes the document's bounding box, stores its center in
 * OptimizationOffset and writes the box relative to that center. It then caches viewports against
 * the same center. Mesh instance transforms are shifted by the negated center before the meshes
 * are cached, and prefab positions are shifted after.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using WelmeTor.Format.Optimizer.Cache;
using WelmeTor.Format.Optimizer.Transformer;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;


namespace WelmeTor.Format.Optimizer.Meta
{
    public class CacheMeta
    {
        /// <summary>
        /// Shared static value, overwritten by every WriteDocumentMeta call with the center that
        /// was subtracted.
        /// </summary>
        public static Vector3 OptimizationOffset;
        
        public static void Write(Document document, BinaryWriter writer, List<Viewport> viewports)
        {
            writer.Write(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            writer.Write(System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            WriteDocumentMeta(document, writer, viewports);
        }
        

        private static void WriteDocumentMeta(Document document, BinaryWriter writer, List<Viewport> viewports)
        {
            Bounding bounding = Bounds.GetBounding(document);
            Vector3 center = bounding.Center;
            OptimizationOffset = center;
            // Shifting each bound by the center writes the box in the same recentered space as the
            // shifted instances.
            bounding.MaxX -= center.X;
            bounding.MinX -= center.X;
            bounding.MaxY -= center.Y;
            bounding.MinY -= center.Y;
            bounding.MaxZ -= center.Z;
            bounding.MinZ -= center.Z;

            Bounds.WriteBounding(bounding, writer);

            ViewportCacheWriter.CacheViewports(viewports, center, writer);
            
            document.Meshes.AsParallel().ForAll(m =>
            {
                // With a limit of 2, only meshes with at most two faces in total are double-faced.
                UnityMeshTransformer.DoubleFacing(m, 2);
                UnityMeshTransformer.ShiftToCenter(m, new Vector3(-center.X, -center.Y, -center.Z));
                m.RecalculateNormals();
            });

            // Meshes are cached only after the parallel shift and normal recalculation have
            // finished for all of them.
            UnityMeshCacheWriter.CacheUnityMesh(document, writer);

            // Prefabs are shifted after the mesh cache is written, so only code running after this
            // method sees the centered positions.
            document.Prefabs.AsParallel().ForAll(p =>
            {
                p.Position = new Vector3(p.Position.X - center.X,
                    p.Position.Y - center.Y,
                    p.Position.Z - center.Z);
            });
        }
    }
}
