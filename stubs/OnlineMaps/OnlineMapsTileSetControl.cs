// Stand-in for the Online Maps core's tileset control (absent from the repository): the map drawn as a mesh of tiles.
using System;
using UnityEngine;

public partial class OnlineMapsTileSetControl : OnlineMapsControlBaseDynamicMesh
{
    public static new OnlineMapsTileSetControl instance { get { return _instance as OnlineMapsTileSetControl; } }

    public bool compressTextures = true;
    public bool checkScreenSizeForWheelZoom;
    public Action OnSmoothZoomBegin;
    public Action OnSmoothZoomFinish;

    public void Resize(int width, int height, float sizeX, float sizeY)
    {
        Resize(width, height, false);
        sizeInScene = new Vector2(sizeX, sizeY);
    }

    public void Resize(int width, int height, bool changeSizeInScene = true)
    {
        map.width = width;
        map.height = height;
        if (changeSizeInScene) sizeInScene = new Vector2(width, height);
        map.Redraw();
    }
}
