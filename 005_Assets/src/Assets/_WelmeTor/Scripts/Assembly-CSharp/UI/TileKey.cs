using System;
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{
    // How a minimap tile is rendered.
    public enum TileRenderMethod
    {
        TopdownCamera
    }

    // A minimap tile: at scale level s a tile covers 2^s x 2^s world units; TilePos is its index on that grid.
    public struct TileKey : IEquatable<TileKey>
    {
        public int ScaleLevel;
        public Vector3Int TilePos;
        public TileRenderMethod RenderMethod;
        public bool WithGrid;

        public float Size => Mathf.Pow(2, ScaleLevel);

        public static TileKey FromWorldPos(Vector3 worldPos, int scaleLevel)
        {
            var size = Mathf.Pow(2, scaleLevel);
            return new TileKey
            {
                ScaleLevel = scaleLevel,
                TilePos = new Vector3Int(Mathf.FloorToInt(worldPos.x / size), 0, Mathf.FloorToInt(worldPos.z / size))
            };
        }

        // The tile's centre.
        public Vector3 ToWorldPos() => CornerWorldPos(new Vector2(0.5f, 0.5f));

        // A point of the tile: (0, 0) is its lowest corner, (1, 1) the highest.
        public Vector3 CornerWorldPos(Vector2 uv) => new Vector3((TilePos.x + uv.x) * Size, TilePos.y * Size, (TilePos.z + uv.y) * Size);

        public bool Equals(TileKey other) => ScaleLevel == other.ScaleLevel && TilePos.Equals(other.TilePos) && RenderMethod == other.RenderMethod && WithGrid == other.WithGrid;
        public override bool Equals(object obj) => obj is TileKey other && Equals(other);
        public override int GetHashCode() => (ScaleLevel * 397 ^ TilePos.GetHashCode()) * 31 + (int)RenderMethod * 2 + (WithGrid ? 1 : 0);
    }
}
