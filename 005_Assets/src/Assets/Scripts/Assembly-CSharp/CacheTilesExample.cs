/*
 * Caches map tiles on disk so a later session can show them without downloading. Start subscribes
 * two handlers: one writes each loaded tile's bytes to a file, and one reads that file back when a
 * tile needs a fallback. Both handlers build the file path with GetTilePath, so a tile is found
 * again only under the same provider, map type, zoom and coordinates.
 */
using System.IO;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/CacheTilesExample")]
    public class CacheTilesExample : MonoBehaviour
    {
        private static string GetTilePath(MapTile tile)
        {
            // The tile must be a MapTile2, or mapTile is null and the next lines throw.
            MapTile2 mapTile = tile as MapTile2;
            string[] parts = new string[]
            {
                Application.persistentDataPath,
                "OnlineMapsTileCache",
                mapTile.MapType.Provider.Id,
                mapTile.MapType.Id,
                tile.Zoom.ToString(),
                tile.X.ToString(),
                tile.Y.ToString() + ".png"
            };
            // For example, zoom 3, x 4, y 2 gives
            // persistentDataPath/OnlineMapsTileCache/provider/type/3/4/2.png.
            return string.Join("/", parts);
        }

        private void Start()
        {
            MapTile.TileLoaded += OnTileLoaded;
            TileManager.TileLoadFallback += OnTileLoadFallback;
        }

        private void OnTileLoaded(MapTile tile)
        {
            string text = GetTilePath(tile);
            // File.WriteAllBytes does not create missing folders, so the directory is created
            // first.
            DirectoryInfo directoryInfo = new FileInfo(text).Directory;
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            File.WriteAllBytes(text, tile.Request.Bytes);
        }

        private void OnTileLoadFallback(MapTile tile)
        {
            string path = GetTilePath(tile);
            // If no cached file exists, the tile is loaded through the normal path instead.
            if (File.Exists(path))
            {
                var texture = new Texture2D(256, 256, TextureFormat.RGB24, false);
                // LoadImage resizes the texture to the stored image, so the 256x256 size is only a
                // starting value.
                texture.LoadImage(File.ReadAllBytes(path));
                texture.wrapMode = TextureWrapMode.Clamp;
                // When the map renders into one texture, the tile's pixels go into the shared
                // buffer and the temporary texture is destroyed. Otherwise the tile keeps the
                // texture and is marked loaded.
                if (OnlineMapsControlBase.instance.resultIsTexture)
                {
                    (tile as MapTile2).StorePixelsLoaded(texture);
                    OnlineMaps.instance.buffer.ApplyTile(tile);
                    MapGeometry.SafeDestroy(texture);
                }
                else
                {
                    tile.MainTexture = texture;
                    tile.State = LoadState2.loaded;
                }
                OnlineMaps.instance.Redraw();
            }
            else TileManager.StartTileLoad(tile);
        }
    }
}
