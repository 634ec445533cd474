// Stand-in for the Online Maps core's 2D marker (absent from the repository): a texture placed on the map at its
// position, aligned by its anchor, scaled and rotated.
using System;
using UnityEngine;

public partial class OnlineMapsMarker : OnlineMapsMarkerBase
{
    public Texture2D texture;
    public AnchorPosition align = AnchorPosition.Bottom;
    public Color32[] colors;
    public int width;
    public int height;
    public Rect screenRect;

    public OnlineMapsMarker() { }

    /// <summary>Reads the texture's size and pixels (or takes the given size).</summary>
    public void Init(int? width = null, int? height = null)
    {
        InitSize();
        if (width.HasValue) this.width = width.Value;
        if (height.HasValue) this.height = height.Value;
        if (OnInitComplete != null) OnInitComplete(this);
    }

    public void InitSize()
    {
        if (texture == null) { width = height = 0; colors = null; return; }
        width = texture.width;
        height = texture.height;
        colors = texture.GetPixels32();
    }

    public void InitDimensions() { InitSize(); }
    public void SetSize() { InitSize(); }
    public void SetTexture() { InitSize(); }

    public void RefreshTexture(Texture2D newTexture, Color32[] newColors)
    {
        if (newTexture != null) texture = newTexture;
        InitSize();
        if (newColors != null) colors = newColors;
    }

    public Color32[] GetColors() { return colors; }
    public int GetHeight() { return height; }
    public float GetScale() { return scale; }

    /// <summary>The offset of the marker's texture from its position, by its alignment.</summary>
    public OnlineMapsVector2i GetAlignOffset()
    {
        int x = 0, y = 0;
        switch (align)
        {
            case AnchorPosition.Bottom: x = width / 2; y = height; break;
            case AnchorPosition.BottomLeft: y = height; break;
            case AnchorPosition.BottomRight: x = width; y = height; break;
            case AnchorPosition.Center: x = width / 2; y = height / 2; break;
            case AnchorPosition.Left: y = height / 2; break;
            case AnchorPosition.Right: x = width; y = height / 2; break;
            case AnchorPosition.Top: x = width / 2; break;
            case AnchorPosition.TopRight: x = width; break;
        }
        return new OnlineMapsVector2i(x, y);
    }

    /// <summary>The pixel of the marker's top-left corner in the map's pixel space at its zoom, relative to a tile.</summary>
    public OnlineMapsVector2i GetAlignedPosition(double tlx, double tly)
    {
        double tx, ty;
        GetTilePosition(out tx, out ty);
        OnlineMapsVector2i offset = GetAlignOffset();
        return new OnlineMapsVector2i((int)((tx - tlx) * GeoUtils.TileSize) - offset.x, (int)((ty - tly) * GeoUtils.TileSize) - offset.y);
    }

    public OnlineMapsVector2i GetPosition(int px, int py)
    {
        OnlineMapsVector2i offset = GetAlignOffset();
        return new OnlineMapsVector2i(px - offset.x, py - offset.y);
    }

    public Action<OnlineMapsMarkerBase> OnLongPress;

    /// <summary>The marker's alignment as a pivot (0..1 of its size).</summary>
    public Pivot anchor { get { return new Pivot(align); } }
    public Pivot pivot { get { return anchor; } }

    public class Pivot
    {
        private readonly AnchorPosition align;
        public Pivot(AnchorPosition align) { this.align = align; }
        public Vector2 PixelPosition() { return OnlineMapsVector2i.GetAlignVector(align); }
    }

    /// <summary>Whether the marker lies in the map's view.</summary>
    public bool inMapView { get { return OnlineMaps.instance != null && OnlineMaps.instance.InMapView(longitude, latitude); } }
    public bool IsEnabled() { return enabled; }
    public float Colatitude { get { return 90 - (float)latitude; } }
    public double GetDepth() { return -latitude; }

    public AnchorPosition GetAlign() { return align; }
    public OnlineMapsVector2i GetSize() { return new OnlineMapsVector2i(width, height); }
    public OnlineMapsVector2i GetPixelSize() { return GetSize(); }
    public OnlineMapsVector2i GetPositionOnTexture() { return GetSize(); }
    public float GetScaleFactor() { return scale; }
    public Color32[] GetMarkerColors() { return colors; }
    public Color32[] GetPixelColors() { return colors; }
    public Color32[] GetTextureColors32() { return colors; }
    public Color32[] GetColorsAlt() { return colors; }
    public void ReadPosition(out double lng, out double lat) { GetPosition(out lng, out lat); }
    public void SetTextureScale(Texture2D newTexture, Color32[] newColors) { RefreshTexture(newTexture, newColors); }
    public void SetupSize() { InitSize(); }

    public bool HitTest(Vector2 coords, int zoom) { return enabled && range.IsWithinBounds(zoom); }
}
