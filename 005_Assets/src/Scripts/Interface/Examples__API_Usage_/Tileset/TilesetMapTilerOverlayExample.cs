/*
 * Lays per-tile overlay textures from Resources over map tiles, both when a tile comes from the
 * cache and when its load starts, then passes the inspector alpha to pending tiles whenever it
 * changes.
 */
using System;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// This example demonstrates how to create a custom overlay.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/TilesetMapTilerOverlayExample")]
    public class TilesetMapTilerOverlayExample : MonoBehaviour
    {
        /// <summary>
        /// Transparency of the overlay
        /// </summary>
        [Range(0, 1)]
        public float alpha = 1.0f;

        /// <summary>
        /// Last alpha pushed to tiles; matching the default means nothing is pushed until the
        /// slider moves.
        /// </summary>
        private float _alpha = 1.0f;

        private void Start()
        {
            if (OnlineMapsCache.Instance != null) OnlineMapsCache.Instance.OnLoadedFromCache += OnTileDownloaded;
            TileManager.TileLoadFallback += OnStartDownloadTile;
        }

        private void OnStartDownloadTile(MapTile tile)
        {
            OnTileDownloaded(tile);
            // The handler starts the tile load itself after setting the overlay.
            TileManager.StartTileLoad(tile);
        }

        private static void OnTileDownloaded(MapTile tile)
        {
            // For example, zoom 3, x 4, y 2 gives "OnlineMapsOverlay/3/4/2"; with no asset the
            // tile is left unchanged.
            Texture2D texture = Resources.Load<Texture2D>($"OnlineMapsOverlay/{tile.Zoom}/{tile.X}/{tile.Y}");
            if (texture != null)
            {
                // The tile keeps its own copy, so the loaded asset can be unloaded.
                tile.Texture = Instantiate(texture);
                Resources.UnloadAsset(texture);
            }
        }

        private void Update()
        {
            if (Math.Abs(_alpha - alpha) > float.Epsilon)
            {
                _alpha = alpha;
                // Iteration of PendingLoads is done under MapTile.SyncRoot.
                lock (MapTile.SyncRoot)
                {
                    foreach (MapTile tile in OnlineMaps.instance.tileManager.PendingLoads)
                    {
                        tile.Alpha = alpha;
                    }
                }
            }
        }
    }
}
