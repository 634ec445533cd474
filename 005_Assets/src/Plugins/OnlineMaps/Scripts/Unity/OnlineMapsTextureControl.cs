using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Component to display the map as a texture on the material.\n
/// For correct operation, you need to attach it to an object that contains a MeshRenderer component.\n
/// If the material does not have a texture, the component will not work.
/// </summary>
[AddComponentMenu("SylaRa/Online Maps/Controls/Texture")]
[RequireComponent(typeof(MeshRenderer))]
[Serializable]
public class OnlineMapsTextureControl : OnlineMapsControlBase3D
{
    public override bool GetTile(Vector2 position, out double tileX, out double tileY)
    {
        tileX = tileY = 0;
        RaycastHit hit;
        if (!cl.Raycast(activeCamera.ScreenPointToRay(position), out hit, 100000f)) return false;
        if (rendererInstance == null || rendererInstance.sharedMaterial == null || rendererInstance.sharedMaterial.mainTexture == null) return false;

        Vector2 hitPosition = hit.textureCoord;
        float zoomCoof = map.zoomCoof;

        // UV is shifted so the texture centre (0.5, 0.5) becomes 0 and the map's current tile
        // position is the origin. The offset is then scaled by zoomCoof: u = 1 with zoomCoof 1
        // gives +0.5.
        hitPosition.x = (hitPosition.x - 0.5f)*zoomCoof;
        hitPosition.y = (hitPosition.y - 0.5f)*zoomCoof;

        // Map size in 256-pixel tiles, using integer division. For example, 1024 px gives 4 tiles,
        // so u = 1 lands 2 tiles right of centre.
        int tilePixelWidth = map.width / 256;
        int tilePixelHeight = map.height / 256;

        map.GetTilePosition(out tileX, out tileY);
        tileX += tilePixelWidth * hitPosition.x;
        // Y is subtracted because texture V grows upward while tile Y grows downward.
        tileY -= tilePixelHeight * hitPosition.y;
        return true;
    }

    public override bool GetCoords(Vector2 position, out double lng, out double lat)
    {
        lng = lat = 0;
        double tilex, tiley;
        if (!GetTile(position, out tilex, out tiley)) return false;
        map.projection.TileToCoordinates(tilex, tiley, map.zoom, out lng, out lat);
        return true;
    }

    /// <summary>
    /// Singleton instance of OnlineMapsTextureControl.
    /// </summary>
    public static OnlineMapsTextureControl instance
    {
        get { return _instance as OnlineMapsTextureControl; }
    }

    public override void SetTexture(Texture2D texture)
    {
        base.SetTexture(texture);

        GetComponent<Renderer>().sharedMaterial.mainTexture = texture;
    }
}
