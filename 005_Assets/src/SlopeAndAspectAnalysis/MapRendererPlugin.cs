/*
 * Builds and updates a rectangular map overlay given by a top-left corner plus width and height,
 * and renders it in one of two ways. For a texture, DrawPixels fills and outlines the rectangle
 * directly into a pixel buffer. For a tileset scene, OnTileSetChanged builds a two-submesh mesh: a
 * border strip and a fill quad. Each geometry setter rebuilds the corner array through
 * RecalculateCoords and flags the map for a redraw. The mesh path projects the corners to scene
 * space, clamps them to the visible area, and draws border edges only on sides that were not
 * clipped. It uses static scratch lists that every instance shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RectangleOverlay : DrawingElement
{
    /// <summary>
    /// These scratch buffers are shared by every RectangleOverlay and are cleared and refilled on
    /// each OnTileSetChanged, so their contents are valid only until the next rebuild of any
    /// instance.
    /// </summary>
    private static List<Vector3> vertices;
    private static List<Vector3> normals;
    private static List<int> trianglesFill;
    private static List<int> trianglesCenter;
    private static List<Vector2> uv;
    private static List<Vector2> cList;

    /// <summary>
    /// Holds the four corners as x,y pairs in the order top-left, top-right, bottom-right,
    /// bottom-left; it is set to null on release, which also turns IsInteractive off.
    /// </summary>
    private double[] coords;
    private double topLeftPositionX;
    private double topLeftPositionY;
    private Texture2D texture;

    /// <summary>
    /// Chains to the four-number constructor first, so coords exist before the border colour is
    /// applied.
    /// </summary>
    public RectangleOverlay(double topLeftPositionX, double topLeftPositionY, double width, double height, Color borderColor) : this(topLeftPositionX, topLeftPositionY, width, height)
    {
        this.borderColor = borderColor;
    }

    public override bool IsInteractive()
    {
        return coords != null;
    }

    /// <summary>
    /// The default fill is fully transparent white; with alpha 0 and no texture, HasSecondMaterial
    /// stays false.
    /// </summary>
    private Color fillColor = new Color(1, 1, 1, 0);
    private Color borderColor = Color.black;

    /// <summary>
    /// The width of the border.
    /// </summary>
    public float Thickness = 1f;
    private double width = 1;
    private double height = 1;
    /// <summary>
    /// Every other constructor ends up here, so this is the only place besides the setters that
    /// builds coords.
    /// </summary>
    public RectangleOverlay(double topLeftPositionX, double topLeftPositionY, double width, double height)
    {
        this.topLeftPositionX = topLeftPositionX;
        this.topLeftPositionY = topLeftPositionY;
        this.width = width;
        this.height = height;
        RecalculateCoords();
    }
    public RectangleOverlay(OnlineMapsVector2d topLeftPosition, OnlineMapsVector2d bottomRightPosition, Color borderColor, float borderWidth, Color fillColor) : this(topLeftPosition, bottomRightPosition, borderColor, borderWidth)
    {
        this.fillColor = fillColor;
    }
    /// <summary>
    /// Draws a single two-corner border segment for the case where three sides are clipped. The
    /// starting corner is chosen from the first set flag among sY, eX and eY, defaulting to corner
    /// 0, and wraps past 3 back to 0.
    /// </summary>
    private void GetRects(OnlineMapsTileSetControl api, bool sY, bool eX, bool eY, List<Vector2> tmpCoords, List<Vector2> c, ref List<Vector3> vertices, ref List<Vector3> normals, ref List<int> trianglesCenter, ref List<Vector2> uv)
    {
        int shift = 0;
        if (sY)
        {
            shift = 3;
        }
        else if (eX)
        {
            shift = 2;
        }
        else if (eY)
        {
            shift = 1;
        }

        for (int i = 0; i < 2; i++)
        {
            int ci = i + shift;
            if (ci > 3) ci -= 4;
            tmpCoords.Add(c[ci]);
        }

        EmitLineSegments(api, ref tmpCoords, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
    }
    public double Height
    {
        get { return this.height; }
        // Setting a size or origin component only marks needRedraw, while the texture, line width
        // and colour setters call Redraw immediately.
        set
        {
            this.height = value;
            RecalculateCoords();
            if (Map != null) Map.Instance.needRedraw = true;
        }
    }

    public Texture2D Texture
    {
        get { return texture; }
        set
        {
            texture = value;
            if (Map != null) Map.Instance.Redraw();
        }
    }

    public double Width
    {
        get { return width; }
        set
        {
            width = value;
            RecalculateCoords();
            if (Map != null) Map.Instance.needRedraw = true;
        }
    }

    public double OriginX
    {
        get { return topLeftPositionX; }
        set
        {
            topLeftPositionX = value;
            RecalculateCoords();
            if (Map != null) Map.Instance.needRedraw = true;
        }
    }

    public double OriginY
    {
        get { return topLeftPositionY; }
        set
        {
            topLeftPositionY = value;
            RecalculateCoords();
            if (Map != null) Map.Instance.needRedraw = true;
        }
    }

    /// <summary>
    /// Corners run clockwise from the origin, so a width of 5 and height of 8 at (10,20) yield
    /// (10,20),(15,20),(15,28),(10,28).
    /// </summary>
    private void RecalculateCoords()
    {
        coords = new double[]
        {
            topLeftPositionX, topLeftPositionY,
            topLeftPositionX + width, topLeftPositionY,
            topLeftPositionX + width, topLeftPositionY + height,
            topLeftPositionX, topLeftPositionY + height
        };
    }

    public OnlineMapsVector2d EastPoint
    {
        get { return new OnlineMapsVector2d(topLeftPositionX + width, topLeftPositionY); }
        // Moves the top-right corner while keeping the bottom edge fixed: from origin (10,20) with
        // size 5x8, setting (18,22) gives width 8, top 22 and height 28-22=6.
        set
        {
            double tmpH = topLeftPositionY + height;
            width = value.x - topLeftPositionX;
            topLeftPositionY = value.y;
            height = tmpH - topLeftPositionY;
            RecalculateCoords();
            if (Map != null) Map.Instance.needRedraw = true;
        }
    }

    public OnlineMapsVector2d FarCorner
    {
        get { return new OnlineMapsVector2d(topLeftPositionX + width, topLeftPositionY + height); }
        // The origin stays put, so a point left of or above the origin produces a negative width
        // or height.
        set
        {
            width = value.x - topLeftPositionX;
            height = value.y - topLeftPositionY;
            RecalculateCoords();
            if (Map != null) Map.Instance.needRedraw = true;
        }
    }

    public OnlineMapsVector2d BottomLeft
    {
        get { return new OnlineMapsVector2d(topLeftPositionX, topLeftPositionY + height); }
        // Moves the bottom-left corner while keeping the right edge fixed, by saving x+width
        // before the origin changes.
        set
        {
            double tmpW = topLeftPositionX + width;
            topLeftPositionX = value.x;
            height = value.y - topLeftPositionY;
            width = tmpW - topLeftPositionX;
            RecalculateCoords();
            if (Map != null) Map.Instance.needRedraw = true;
        }
    }

    public override void DrawPixels(Color32[] col, Vector2 textureOffset, int textureWidth, int textureHeight, float tileSize, bool countryOnly = false)
    {
        if (!Enabled) return;
        // Skips drawing when the element is disabled or the current zoom is outside VisibleRange.
        if (VisibleRange != null && !VisibleRange.InRange(Map.Instance.floatZoom)) return;

        FillPolygonPixels(col, textureOffset, textureWidth, textureHeight, tileSize, coords, BorderColor, countryOnly);
        DrawPolylinePixels(col, textureOffset, textureWidth, textureHeight, tileSize, coords, FillColor, LineWidth, true, countryOnly);
    }

    public RectangleOverlay(double topLeftPositionX, double topLeftPositionY, double width, double height, Color borderColor, float borderWidth) : this(topLeftPositionX, topLeftPositionY, width, height, borderColor)
    {
        this.Thickness = borderWidth;
    }

    public RectangleOverlay(double topLeftPositionX, double topLeftPositionY, double width, double height, Color borderColor, float borderWidth, Color fillColor) : this(topLeftPositionX, topLeftPositionY, width, height, borderColor, borderWidth)
    {
        this.fillColor = fillColor;
    }

    public override OnlineMapsVector2d DefaultPosition
    {
        // The centre is cast to float before the vector is built, so very precise coordinates lose
        // digits here.
        get { return new OnlineMapsVector2d((float)(topLeftPositionX + width / 2), (float)(topLeftPositionY + height / 2)); }
    }

    public float LineWidth
    {
        get { return Thickness; }
        set
        {
            Thickness = value;
            if (Map != null) Map.Instance.Redraw();
        }
    }

    public RectangleOverlay(Rect bounds, Color borderColor, float borderWidth) : this(bounds, borderColor)
    {
        this.Thickness = borderWidth;
    }

    public RectangleOverlay(Rect bounds, Color borderColor) : this(bounds)
    {
        this.borderColor = borderColor;
    }

    public override void OnTileSetChanged(OnlineMapsTileSetControl api, int zoom)
    {
        base.OnTileSetChanged(api, zoom);

        // A disabled element or one outside its zoom range is hidden and gets no mesh rebuild.
        if (!Enabled)
        {
            IsVisible = false;
            return;
        }
        if (VisibleRange != null && !VisibleRange.InRange(api.map.floatZoom))
        {
            IsVisible = false;
            return;
        }

        CreateRenderer(api, FillColor, BorderColor, null, null);

        // Only the second material carries the texture, and it is reassigned only when it differs.
        if (Materials.Length > 1 && Materials[1].mainTexture != texture)
        {
            Materials[1].mainTexture = texture;
        }

        Map.Instance.GetCorners(out ViewLeft, out ViewTop, out ViewRight, out ViewBottom);

        List<Vector2> tmpC = BuildScreenPath(coords, true, false);

        // Scene-space bounds of the projected rectangle, taken from corners 0 and 2; they feed
        // both the overlap test and the texture UV cropping.
        Rect boundsRect = new Rect(
            tmpC[0].x,
            tmpC[2].y,
            tmpC[2].x - tmpC[0].x,
            tmpC[0].y - tmpC[2].y);

        Rect maskRect = new Rect(0, 0, api.sizeInScene.x, api.sizeInScene.y);

        bool sX = false, eX = false, sY = false, eY = false;
        int sInCount = 0;

        // Without ClipToBounds the corners are used unclamped, all side flags stay false, and the
        // full outline is drawn.
        if (ClipToBounds)
        {
            // A rectangle entirely outside the scene area is hidden and keeps its previous mesh.
            if (!maskRect.Overlaps(boundsRect))
            {
                if (IsVisible)
                {
                    IsVisible = false;
                }

                return;
            }

            if (!IsVisible)
            {
                IsVisible = true;
            }

            // Clamps each corner into the scene area and records which of the four sides were
            // crossed; sInCount counts distinct sides, 0 to 4, not corners.
            for (int i = 0; i < tmpC.Count; i++)
            {
                Vector2 c = tmpC[i];

                if (c.x < 0)
                {
                    c.x = 0;
                    if (!sX) sInCount++;
                    sX = true;
                }

                if (c.y < 0)
                {
                    c.y = 0;
                    if (!sY) sInCount++;
                    sY = true;
                }

                if (c.x > api.sizeInScene.x)
                {
                    c.x = api.sizeInScene.x;
                    if (!eX) sInCount++;
                    eX = true;
                }

                if (c.y > api.sizeInScene.y)
                {
                    c.y = api.sizeInScene.y;
                    if (!eY) sInCount++;
                    eY = true;
                }

                tmpC[i] = c;
            }
        }

        if (vertices == null) vertices = new List<Vector3>(16);
        else vertices.Clear();

        if (normals == null) normals = new List<Vector3>(16);
        else normals.Clear();

        if (trianglesFill == null) trianglesFill = new List<int>(6);
        else trianglesFill.Clear();

        if (trianglesCenter == null) trianglesCenter = new List<int>();
        else trianglesCenter.Clear();

        if (uv == null) uv = new List<Vector2>(16);
        else uv.Clear();

        // Untextured or unclipped quads map the whole texture. Otherwise the UVs are cropped to
        // the visible part: with bounds x -50, width 200 and mask width 100, l = 0.25 and r =
        // 150/200 = 0.75.
        if (!ClipToBounds || texture == null)
        {
            uv.Add(new Vector2(0, 0));
            uv.Add(new Vector2(0, 1));
            uv.Add(new Vector2(1, 1));
            uv.Add(new Vector2(1, 0));
        }
        else
        {
            float l = Mathf.Max(-boundsRect.x / boundsRect.width, 0);
            float t = 1 - Mathf.Max(-boundsRect.y / boundsRect.height, 0);
            float r = Mathf.Min((maskRect.width - boundsRect.x) / boundsRect.width, 1);
            float b = 1 - Mathf.Min((maskRect.height - boundsRect.y) / boundsRect.height, 1);

            uv.Add(new Vector2(l, b));
            uv.Add(new Vector2(r, b));
            uv.Add(new Vector2(r, t));
            uv.Add(new Vector2(l, t));
        }

        // Fill vertices are the clamped corners with x negated and a small fixed height, so the
        // quad sits just below the border strip.
        vertices.Add(new Vector3(-tmpC[0].x, -0.05f, tmpC[0].y));
        vertices.Add(new Vector3(-tmpC[1].x, -0.05f, tmpC[1].y));
        vertices.Add(new Vector3(-tmpC[2].x, -0.05f, tmpC[2].y));
        vertices.Add(new Vector3(-tmpC[3].x, -0.05f, tmpC[3].y));

        // Each side that was not clipped is pushed out by LineWidth so the fill reaches under the
        // border; clipped sides stay on the scene edge.
        if (!sY)
        {
            vertices[2] += new Vector3(0, 0, LineWidth);
            vertices[3] += new Vector3(0, 0, LineWidth);
        }
        if (!eY)
        {
            vertices[0] -= new Vector3(0, 0, LineWidth);
            vertices[1] -= new Vector3(0, 0, LineWidth);
        }
        if (!sX)
        {
            vertices[0] -= new Vector3(LineWidth, 0, 0);
            vertices[3] -= new Vector3(LineWidth, 0, 0);
        }
        if (!eX)
        {
            vertices[1] += new Vector3(LineWidth, 0, 0);
            vertices[2] += new Vector3(LineWidth, 0, 0);
        }

        normals.Add(Vector3.up);
        normals.Add(Vector3.up);
        normals.Add(Vector3.up);
        normals.Add(Vector3.up);

        // The two fill triangles go to submesh 1, which uses the second material.
        trianglesFill.Add(0);
        trianglesFill.Add(2);
        trianglesFill.Add(1);

        trianglesFill.Add(0);
        trianglesFill.Add(3);
        trianglesFill.Add(2);

        if (cList == null)
        {
            cList = new List<Vector2>();
        }
        else
        {
            cList.Clear();
        }

        // With no clipping the outline runs through all four corners and back toward corner 0,
        // with its first and last points moved LineWidth off corner 0 along x and y respectively.
        if (sInCount == 0)
        {
            cList.Add(tmpC[0] + new Vector2(LineWidth, 0));
            cList.Add(tmpC[1]);
            cList.Add(tmpC[2]);
            cList.Add(tmpC[3]);
            cList.Add(tmpC[0] + new Vector2(0, LineWidth));
            EmitLineSegments(api, ref cList, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
        }
        else if (sInCount == 1)
        {
            // With one clipped side the four corners are rotated so that the open path's missing
            // closing edge is the clipped one; sY gives offset 3, so the path is 3,0,1,2 and edge
            // 2-3 is left out.
            int offset = 0;
            if (sY) offset = 3;
            else if (eX) offset = 2;
            else if (eY) offset = 1;

            for (int i = 0; i < 4; i++)
            {
                int ci = i + offset;
                if (ci > 3) ci -= 4;
                cList.Add(tmpC[ci]);
            }

            EmitLineSegments(api, ref cList, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
        }
        else if (sInCount == 2)
        {
            // Clipping on both y sides leaves only edges 1-2 and 3-0, while clipping on both x
            // sides leaves edges 0-1 and 2-3.
            if (eY && sY)
            {
                cList.Add(tmpC[1]);
                cList.Add(tmpC[2]);
                EmitLineSegments(api, ref cList, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
                cList.Add(tmpC[3]);
                cList.Add(tmpC[0]);
                EmitLineSegments(api, ref cList, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
            }
            else if (sX && eX)
            {
                cList.Add(tmpC[0]);
                cList.Add(tmpC[1]);
                EmitLineSegments(api, ref cList, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
                cList.Add(tmpC[2]);
                cList.Add(tmpC[3]);
                EmitLineSegments(api, ref cList, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
            }
            else
            {
                // Two adjacent clipped sides leave a three-corner path; sX with sY gives start 0,
                // so the path is 0,1,2 and edges 2-3 and 3-0 are skipped.
                int start = sX ? (sY ? 0 : 1) : (sY ? 3 : 2);
                for (int i = 0; i < 3; i++) cList.Add(tmpC[(start + i) % 4]);
                EmitLineSegments(api, ref cList, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
            }
        }
        else if (sInCount == 3)
        {
            GetRects(api, sY, eX, eY, cList, tmpC, ref vertices, ref normals, ref trianglesCenter, ref uv);
        }

        else if (sInCount == 4)
        {
            EmitLineSegments(api, ref cList, ref vertices, ref normals, ref trianglesCenter, ref uv, LineWidth);
        }

        // Border triangles go to submesh 0 and fill triangles to submesh 1, matching the material
        // order used for the texture above.
        ElementMesh.Clear();
        ElementMesh.SetVertices(vertices);
        ElementMesh.SetNormals(normals);
        ElementMesh.SetUVs(0, uv);
        ElementMesh.subMeshCount = 2;
        this.IsVisible = true;
        ElementMesh.SetTriangles(trianglesCenter.ToArray(), 0);
        ElementMesh.SetTriangles(trianglesFill.ToArray(), 1);

        ApplyRenderQueue(api, zoom);
    }

    protected override bool HasSecondMaterial
    {
        // The fill material is needed only for a texture or a non-transparent fill colour.
        get { return texture != null || fillColor.a > 0; }
    }

    public override bool HitTest(Vector2 position, int zoom)
    {
        // The bounds are inclusive, in the same coordinate space as the origin; with a negative
        // width or height no position passes.
        if (position.x < topLeftPositionX || position.x > topLeftPositionX + width) return false;
        if (position.y < topLeftPositionY || position.y > topLeftPositionY + height) return false;

        return true;
    }

    public Color FillColor
    {
        get { return borderColor; }
        set
        {
            borderColor = value;
            if (Map != null) Map.Instance.Redraw();
        }
    }

    public Color BorderColor
    {
        get { return fillColor; }
        set
        {
            fillColor = value;
            if (Map != null) Map.Instance.Redraw();
        }
    }

    protected override void OnRelease()
    {
        base.OnRelease();
        // Clearing coords makes IsInteractive return false afterwards.
        coords = null;
    }

    public RectangleOverlay(Rect bounds) : this((double)bounds.x, (double)bounds.y, (double)bounds.width, (double)bounds.height)
    {
    }

    /// <summary>
    /// Width and height are the corner differences, so a bottom-right point left of or above the
    /// top-left point gives negative sizes.
    /// </summary>
    public RectangleOverlay(OnlineMapsVector2d topLeftPosition, OnlineMapsVector2d bottomRightPosition) : this(topLeftPosition.x, topLeftPosition.y, bottomRightPosition.x - topLeftPosition.x, bottomRightPosition.y - topLeftPosition.y)
    {
    }

    public RectangleOverlay(Rect bounds, Color borderColor, float borderWidth, Color fillColor) : this(bounds, borderColor, borderWidth)
    {
        this.fillColor = fillColor;
    }

    protected override string DefaultName
    {
        get { return "Rect"; }
    }

    public OnlineMapsVector2d Origin
    {
        get { return new OnlineMapsVector2d(topLeftPositionX, topLeftPositionY); }
        set
        {
            // Saves the far corner first so that moving the origin resizes the rectangle and the
            // bottom-right stays where it was; FarCorner then rebuilds coords and requests the
            // redraw.
            OnlineMapsVector2d tmpBR = FarCorner;
            topLeftPositionX = value.x;
            topLeftPositionY = value.y;
            FarCorner = tmpBR;
        }
    }

    public RectangleOverlay(OnlineMapsVector2d topLeftPosition, OnlineMapsVector2d bottomRightPosition, Color borderColor) : this(topLeftPosition, bottomRightPosition)
    {
        this.borderColor = borderColor;
    }

    public RectangleOverlay(OnlineMapsVector2d topLeftPosition, OnlineMapsVector2d bottomRightPosition, Color borderColor, float borderWidth) : this(topLeftPosition, bottomRightPosition, borderColor)
    {
        this.Thickness = borderWidth;
    }
}
