/*
 * Maps between screen positions and map positions for a map drawn on a SpriteRenderer. GetTile
 * casts a ray from the main camera, trying 2D physics first and 3D physics second, and accepts
 * only hits on this GameObject. ProjectToTile turns the world hit point into a fraction of the
 * sprite's local bounds and interpolates it between the map's tile corners. GetCoords and
 * GetMappedCoords pass that tile through the map projection to get longitude and latitude.
 * GetScreenPosition runs the same steps in reverse. Every path reads spriteRenderer, so one of the
 * Cache methods must run first.
 */
using UnityEngine;

[AddComponentMenu("SylaRa/Online Maps/Controls/SpriteRenderer")]
[RequireComponent(typeof(SpriteRenderer))]
public class OnlineMapsSpriteRendererControl : OnlineMapsControlBase2D
{
    /// <summary>
    /// Filled lazily by OwnCollider3D, while _collider2D backs the three 2D accessors.
    /// </summary>
    private Collider _collider;

    private Collider2D _collider2D;

    /// <summary>
    /// Assigned by CacheSpriteRenderer or CacheSpriteRendererFallback and dereferenced without a
    /// check by the rect, projection and texture methods.
    /// </summary>
    private SpriteRenderer spriteRenderer;

    public override Rect GetRect()
    {
        // Both world bounds corners are projected to the screen, and the size is their difference.
        // For example, if min projects to (100,50) and max to (300,250), the result is
        // Rect(100,50,200,200).
        Vector2 a = Camera.main.WorldToScreenPoint(spriteRenderer.bounds.min);
        Vector2 b = (Vector2)Camera.main.WorldToScreenPoint(spriteRenderer.bounds.max) - a;
        return new Rect(a.x, a.y, b.x, b.y);
    }

    private bool HitTestPhysics(Vector3 position, out double tx, out double ty)
    {
        tx = (ty = 0.0);
        RaycastHit hitInfo;
        if (!Physics.Raycast(Camera.main.ScreenPointToRay(position), out hitInfo))
        {
            return false;
        }
        // The raycast returns the nearest collider, so if another object lies in front of the
        // sprite this counts as a miss rather than a hit on the map.
        if (hitInfo.collider.gameObject != base.gameObject)
        {
            return false;
        }
        ProjectToTile(hitInfo.point, out tx, out ty);
        return true;
    }

    public static OnlineMapsSpriteRendererControl FindActiveControl()
    {
        // The as cast gives null when the active control is of another type, so callers must check
        // the result.
        return OnlineMapsControlBase._instance as OnlineMapsSpriteRendererControl;
    }

    private bool HitTestPhysics2DLimited(Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 117.0);
        // Unlike HitTestPhysics2D, this search stops at distance 353. Its outputs start at 117.0
        // instead of zero.
        RaycastHit2D rayIntersection = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(position), 353f);
        if (rayIntersection.collider == null || rayIntersection.collider.gameObject != base.gameObject)
        {
            return false;
        }
        // With no Collider2D found, this method reports a hit and leaves tx and ty at 117.0.
        // HitTestPhysics2D returns false in the same case.
        if (OwnCollider2D == null)
        {
            return true;
        }
        ProjectToTile(rayIntersection.point, out tx, out ty);
        return true;
    }

    public Collider2D GetCollider2D()
    {
        if (_collider2D == null)
        {
            _collider2D = GetComponent<Collider2D>();
        }
        return _collider2D;
    }

    private bool HitTestPhysicsAlt(UnityEngine.Vector3 position, out double tx, out double ty)
    {
        // Only the preset 1681.0 differs from HitTestPhysics. It remains in tx and ty whenever the
        // raycast misses.
        tx = (ty = 1681.0);
        RaycastHit hitInfo;
        if (!Physics.Raycast(Camera.main.ScreenPointToRay(position), out hitInfo))
        {
            return false;
        }
        if (hitInfo.collider.gameObject != base.gameObject)
        {
            return false;
        }
        ProjectToTile(hitInfo.point, out tx, out ty);
        return true;
    }

    private void ProjectToTile(Vector3 worldPosition, out double tx, out double ty)
    {
        if (spriteRenderer.sprite == null)
        {
            tx = (ty = 0.0);
            return;
        }
        double tlx;
        double tly;
        double brx;
        double bry;
        map.GetTileCorners(out tlx, out tly, out brx, out bry);
        // When the view crosses the horizontal edge of the tile grid, the right corner is moved
        // one grid width (1 << zoom) further. For example, at zoom 3, tlx 7 and brx 1 become 7 and
        // 9, so the interpolation below spans forward.
        if (tlx > brx)
        {
            brx += 1 << (int)map.zoom;
        }
        Bounds bounds = spriteRenderer.sprite.bounds;
        Vector3 size = bounds.size;
        Vector3 vector = base.transform.worldToLocalMatrix.MultiplyPoint(worldPosition);
        // The sprite pivot is centred, so local coordinates run from -size/2 to +size/2. Adding
        // 0.5 maps them to 0..1; a local x of +0.25·size gives 0.75.
        tx = vector.x / size.x + 0.5;
        ty = vector.y / size.y + 0.5;
        // With tlx 10 and brx 14, a fraction of 0.75 gives tx = 13. A result above the grid width
        // is left for the projection to handle.
        tx = (brx - tlx) * tx + tlx;
        // Local y grows upward, so fraction 1 (the sprite's top edge) maps to tly and fraction 0
        // maps to bry.
        ty = bry - (bry - tly) * ty;
    }

    public override Rect GetSpriteScreenRect()
    {
        Vector2 a = Camera.main.WorldToScreenPoint(spriteRenderer.bounds.min);
        Vector2 b = (Vector2)Camera.main.WorldToScreenPoint(spriteRenderer.bounds.max) - a;
        return new Rect(a.x, a.y, b.x, b.y);
    }

    public override Vector2 GetScreenPosition(double lng, double lat)
    {
        double tlx;
        double tly;
        double brx;
        double bry;
        map.GetTileCorners(out tlx, out tly, out brx, out bry);
        int num = 1 << (int)map.zoom;
        if (tlx > brx)
        {
            brx += num;
        }
        double tx;
        double ty;
        map.projection.CoordinatesToTile(lng, lat, map.zoom, out tx, out ty);
        // Moves a point that lies left of the view into the same wrapped span as brx. For example,
        // at zoom 3, tlx 7 and tx 0.5: 0.5 + 4 < 7, so tx becomes 8.5.
        if (tx + (double)(num / 2) < tlx)
        {
            tx += num;
        }
        // These are offsets from the sprite centre, from -0.5 to 0.5 across the visible area. Y is
        // negated so that tly lands at the top edge, matching ProjectToTile.
        double num2 = (tx - tlx) / (brx - tlx) - 0.5;
        double num3 = 0.5 - (ty - tly) / (bry - tly);
        Bounds bounds = spriteRenderer.sprite.bounds;
        Vector3 size = bounds.size;
        num2 *= size.x;
        num3 *= size.y;
        // The offset is placed at the bounds' centre depth and converted to world space before the
        // camera projection.
        Vector3 worldPos = base.transform.localToWorldMatrix.MultiplyPoint(new Vector3((float)num2, (float)num3, bounds.center.z));
        return Camera.main.WorldToScreenPoint(worldPos);
    }

    protected override void CacheSpriteRendererFallback()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("black");
            MapGeometry.SafeDestroy(this);
        }
    }

    public Collider2D GetCollider2DCached()
    {
        if (_collider2D == null)
        {
            _collider2D = GetComponent<Collider2D>();
        }
        return _collider2D;
    }

    public static OnlineMapsSpriteRendererControl FindActiveControlCached()
    {
        return OnlineMapsControlBase._instance as OnlineMapsSpriteRendererControl;
    }

    public override bool GetTile(Vector2 position, out double tx, out double ty)
    {
        // The || short-circuits, so the 3D raycast runs only when the 2D test fails, and its
        // outputs replace those of the 2D attempt.
        return HitTestPhysics2D(position, out tx, out ty) || HitTestPhysics(position, out tx, out ty);
    }

    public override bool TryGetCoordsFromScreen(Vector2 position, out double tx, out double ty)
    {
        return HitTestPhysics2DLimited(position, out tx, out ty) || HitTestPhysicsAlt(position, out tx, out ty);
    }

    public override void SetTexture(UnityEngine.Texture2D texture)
    {
        base.SetTexture(texture);
        // A sprite is built only once, from the first non-null texture. Later textures reach the
        // renderer only through the property block below.
        if (spriteRenderer.sprite == null && texture != null)
        {
            // The pivot (0.5,0.5) is the centred origin that ProjectToTile and GetScreenPosition
            // assume. Sprite.Create's default of 100 pixels per unit is why the collider divides
            // the texture size by 100.
            spriteRenderer.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            BoxCollider boxCollider = base.GetComponent<BoxCollider>();
            if (boxCollider != null) boxCollider.size = new Vector3((float)texture.width / 100f, (float)texture.height / 100f, 0.2f);
        }
        // A property block overrides _MainTex for this renderer alone, leaving the shared material
        // unchanged.
        MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
        materialPropertyBlock.SetTexture("_MainTex", texture);
        spriteRenderer.SetPropertyBlock(materialPropertyBlock);
    }

    public override bool GetCoords(Vector2 position, out double lng, out double lat)
    {
        lng = (lat = 0.0);
        double tx;
        double ty;
        if (!GetTile(position, out tx, out ty))
        {
            return false;
        }
        map.projection.TileToCoordinates(tx, ty, map.zoom, out lng, out lat);
        return true;
    }

    public override Rect GetOverlayScreenRect()
    {
        Vector2 a = Camera.main.WorldToScreenPoint(spriteRenderer.bounds.min);
        Vector2 b = (Vector2)Camera.main.WorldToScreenPoint(spriteRenderer.bounds.max) - a;
        return new Rect(a.x, a.y, b.x, b.y);
    }

    public override bool GetMappedCoords(Vector2 position, out double lng, out double lat)
    {
        // Differs from GetCoords only in the preset: on a miss the caller gets 1025.0 instead of
        // 0.0.
        lng = (lat = 1025.0);
        double tx;
        double ty;
        if (!GetTile(position, out tx, out ty))
        {
            return false;
        }
        map.projection.TileToCoordinates(tx, ty, map.zoom, out lng, out lat);
        return true;
    }

    private bool HitTestPhysics2D(UnityEngine.Vector2 position, out double tx, out double ty)
    {
        tx = (ty = 0.0);
        RaycastHit2D rayIntersection = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(position), float.PositiveInfinity);
        if (rayIntersection.collider == null || rayIntersection.collider.gameObject != base.gameObject)
        {
            return false;
        }
        // Returning false here lets GetTile fall through to the 3D raycast.
        if (OwnCollider2D == null)
        {
            return false;
        }
        ProjectToTile(rayIntersection.point, out tx, out ty);
        return true;
    }

    protected override void CacheSpriteRenderer()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("Can not find SpriteRenderer.");
            // The component passes itself to MapGeometry.SafeDestroy when no SpriteRenderer is
            // present, since every later method would need it.
            MapGeometry.SafeDestroy(this);
        }
    }

    public Collider2D OwnCollider2D
    {
        get
        {
            // Unity's overloaded == treats a destroyed component as null, so a removed collider
            // triggers a fresh GetComponent lookup rather than returning the stale reference.
            if (_collider2D == null) _collider2D = GetComponent<Collider2D>();
            return _collider2D;
        }
    }

    public static OnlineMapsSpriteRendererControl ActiveControl => OnlineMapsControlBase._instance as OnlineMapsSpriteRendererControl;

    public Collider OwnCollider3D
    {
        get
        {
            if (_collider == null) _collider = gameObject.GetComponent<Collider>();
            return _collider;
        }
    }

}
