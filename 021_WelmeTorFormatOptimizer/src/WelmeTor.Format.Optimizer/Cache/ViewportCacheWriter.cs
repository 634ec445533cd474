/*
 * Writes each viewport's name, position relative to a given center, up and forward directions, and
 * layer visibility pairs. The list is prefixed with its count.
 */
using System.Collections.Generic;
using System.IO;
using WelmeTor.Format.Resources;
using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Format.Optimizer.Cache
{
    public class ViewportCacheWriter
    {
        public static void CacheViewports(List<Viewport> viewports, Vector3 center, BinaryWriter writer)
        {
            writer.Write(viewports.Count);
            foreach (var viewport in viewports)
            {
                writer.Write(viewport.Name);
                // Positions are shifted by the center so they match geometry stored relative to
                // it.
                writer.Write(viewport.WorldPosition.X - center.X);
                writer.Write(viewport.WorldPosition.Y - center.Y);
                writer.Write(viewport.WorldPosition.Z - center.Z);
                // Directions are not offset, because shifting a direction vector would change it.
                writer.Write(viewport.UpDirection.X);
                writer.Write(viewport.UpDirection.Y);
                writer.Write(viewport.UpDirection.Z);
                writer.Write(viewport.ForwardDirection.X);
                writer.Write(viewport.ForwardDirection.Y);
                writer.Write(viewport.ForwardDirection.Z);
                writer.Write(viewport.LayerVisibility.Count);
                foreach (var keyValue in viewport.LayerVisibility)
                {
                    writer.Write(keyValue.Key);
                    writer.Write(keyValue.Value);
                }
            }
        }

    }
}
