using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Example of a custom download tile.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/CustomDownloadTileExample")]
    public class CustomDownloadTileExample : MonoBehaviour
    {
        private OnlineMaps map;

        private void Start()
        {
            map = OnlineMaps.instance;
            TileManager.TileLoadFallback += OnTileLoadFallback;
        }

        /// <summary>
        /// Supplies a blank texture for a tile and redraws the map.
        /// </summary>
        /// <param name="tile">Tile</param>
        private void OnTileLoadFallback(MapTile tile)
        {
            Texture2D texture = new Texture2D(256, 256);
            if (map.control.resultIsTexture)
            {
                (tile as MapTile2).StorePixelsLoaded(texture);
                map.buffer.EnqueueTile(tile);
                // The texture is destroyed right after StorePixelsLoaded and EnqueueTile, so in
                // this branch nothing may keep using it afterwards.
                MapGeometry.SafeDestroy(texture);
            }
            else
            {
                // Here the texture stays as the tile's own texture, so it is not destroyed.
                tile.MainTexture = texture;
                tile.State = LoadState2.loaded;
            }
            map.Redraw();
        }
    }
}
