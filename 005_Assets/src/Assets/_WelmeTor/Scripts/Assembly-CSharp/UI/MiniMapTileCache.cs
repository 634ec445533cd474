using System.Collections.Generic;
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{
    // The minimap's tiles: each tile is rendered once from above (TileKey's area) and kept until the scene's look
    // changes (InvalidateCache). The engine stand-in draws nothing, so a tile is a blank image of the tile's size.
    public class MiniMapTileCache
    {
        public const int TileResolution = 128;
        private static MiniMapTileCache _instance;
        public static MiniMapTileCache Instance => _instance ?? (_instance = new MiniMapTileCache());

        private readonly Dictionary<TileKey, Sprite> _tiles = new Dictionary<TileKey, Sprite>();

        public int Count => _tiles.Count;

        public Sprite RequestTile(TileKey key)
        {
            if (_tiles.TryGetValue(key, out var sprite)) return sprite;
            var texture = new Texture2D(TileResolution, TileResolution);
            sprite = Sprite.Create(texture, new Rect(0, 0, TileResolution, TileResolution), new Vector2(0.5f, 0.5f));
            _tiles[key] = sprite;
            return sprite;
        }

        public void InvalidateCache() => _tiles.Clear();
    }
}
