// The projection's grid (tile) conversions under the names that the Online Maps scripts call them.
public abstract partial class CoordinateTransform
{
    /// <summary>
    /// CoordinatesToTile, GetPosition and LatLongToTile are all ToGridCoordinates; longitude comes
    /// before latitude.
    /// </summary>
    public void CoordinatesToTile(double lng, double lat, int zoom, out double tx, out double ty)
    {
        ToGridCoordinates(lng, lat, zoom, out tx, out ty);
    }

    /// <summary>
    /// TileToCoordinates, TileToCoords and GetTileRect are all FromGridCoordinates. GetTileRect
    /// returns one lng/lat point.
    /// </summary>
    public void TileToCoordinates(double tx, double ty, int zoom, out double lng, out double lat)
    {
        FromGridCoordinates(tx, ty, zoom, out lng, out lat);
    }

    public void TileToCoords(double tx, double ty, int zoom, out double lng, out double lat)
    {
        FromGridCoordinates(tx, ty, zoom, out lng, out lat);
    }

    /// <summary>At the zoom of the map in the scene.</summary>
    public void CoordinatesToTile(double lng, double lat, out double tx, out double ty)
    {
        ToGridCoordinates(lng, lat, OnlineMaps.instance.zoom, out tx, out ty);
    }

    public void GetPosition(double lng, double lat, int zoom, out double tx, out double ty)
    {
        ToGridCoordinates(lng, lat, zoom, out tx, out ty);
    }

    public void GetTileRect(double tx, double ty, int zoom, out double lng, out double lat)
    {
        FromGridCoordinates(tx, ty, zoom, out lng, out lat);
    }

    public void LatLongToTile(double lng, double lat, int zoom, out double tx, out double ty)
    {
        ToGridCoordinates(lng, lat, zoom, out tx, out ty);
    }
}
