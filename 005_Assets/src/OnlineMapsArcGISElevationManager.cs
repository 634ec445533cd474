/*
 * Fetches a square grid of terrain heights from an ArcGIS elevation service for the area around
 * the visible map and stores it as the manager's elevation data. RequestNewElevationData works out
 * the geographic bounds and either downloads them itself or hands them to an OnGetElevation
 * handler. StartDownloadElevation sends the web request, and ApiRequestComplete parses the reply
 * into elevationData. The pending* fields carry the requested bounds from the request to the
 * reply, and the request and isLoading fields stop a second request starting while one is
 * outstanding.
 */
using System;
using UnityEngine;

/// <summary>
/// Arc GIS elevation manager.
/// </summary>
[BindingAttribute2("ArcGIS Elevations", typeof(OnlineMapsControlBaseDynamicMesh), "Elevations")]
[AddComponentMenu("SylaRa/Online Maps/Elevations/ArcGIS")]
public class OnlineMapsArcGISElevationManager : OnlineMapsSinglePartElevationManager<OnlineMapsArcGISElevationManager>
{
    /// <summary>
    /// Resolution of the elevation data. From 16 to 100.
    /// </summary>
    public int resolution = 32;

    /// <summary>
    /// Non-null while a download is in progress; RequestNewElevationData returns early while it is
    /// set.
    /// </summary>
    private DownloadRequest request;
    /// <summary>
    /// Side length of the grid expected in the reply, copied from the clamped resolution when the
    /// download starts.
    /// </summary>
    private int textureSize;

    /// <summary>
    /// Clearing both gates lets the next RequestNewElevationData call start a fresh request.
    /// </summary>
    public override void CancelCurrentElevationRequest()
    {
        isLoading = false;
        request = null;
    }

    private void ApiRequestComplete(DownloadRequest response)
    {
        request = null;

        // A failed download returns before the map redraw at the end of this method.
        if (response.HasFailure)
        {
            Debug.Log(response.ErrorMessage);
            return;
        }

        string json = response.Text;

        try
        {
            bool isNew = false;
            SavePreviousData();
            // The array is only allocated on the first reply and is reused after that.
            if (elevationData == null)
            {
                elevationData = new short[textureSize, textureSize];
                isNew = true;
            }

            int p = json.IndexOf("\"data\":[");
            if (p == -1)
            {
                // If no data array arrives on the first reply, the zero-filled grid still gets the
                // pending bounds and dimensions.
                if (isNew)
                {
                    dataOriginX = pendingOriginX;
                    dataOriginY = pendingOriginY;
                    dataWidth = pendingWidth;
                    dataHeight = pendingHeight;
                    SavePreviousData();
                    columnCount = textureSize;
                    rowCount = textureSize;
                }

                Debug.LogWarning(json);
                if (OnElevationFails != null) OnElevationFails(json);
                return;
            }

            // Skips the 8 characters of "data":[ so that c starts at the first number.
            p += 8;

            int i = 0;
            int x = 0;
            bool isNegative = false;
            // Digits build up the value, a minus sign marks it negative, and a comma stores it.
            // Any other character, such as the closing bracket, ends the loop.
            for (int c = p; c < json.Length; c++)
            {
                char ch = json[c];
                if (ch == ',')
                {
                    int tx = i % textureSize;
                    // Rows are stored in reverse order. With textureSize 32, i=0 goes to [0,31]
                    // and i=33 goes to [1,30].
                    int ty = textureSize - i / textureSize - 1;

                    if (isNegative) x = -x;
                    elevationData[tx, ty] = (short)x;
                    x = 0;
                    isNegative = false;
                    i++;
                }
                else if (ch == '-') isNegative = true;
                else if (ch < '0' || ch > '9') break;
                else x = x * 10 + (ch - '0');
            }

            if (isNegative) x = -x;
            // The last number has no comma after it, so it is stored here. Index size*size-1 maps
            // to [size-1, 0].
            elevationData[textureSize - 1, 0] = (short)x;
            dataOriginX = pendingOriginX;
            dataOriginY = pendingOriginY;
            dataWidth = pendingWidth;
            dataHeight = pendingHeight;
            columnCount = textureSize;
            rowCount = textureSize;

            UpdateData();

            if (OnElevationUpdated != null) OnElevationUpdated();

            ControlUpdater.UpdateControl();
        }
        catch (Exception exception)
        {
            Debug.Log(exception.Message + exception.StackTrace);
            if (OnElevationFails != null) OnElevationFails(exception.Message);
        }

        MapControl.Redraw();
    }

    public override void RequestNewElevationData()
    {
        base.RequestNewElevationData();

        if (request != null || isLoading) return;

        mapCenterPoint = centerPosition;
        // Tiles are counted in 256-pixel steps, plus 2 for margin. The corners below add one more
        // tile on each side.
        int tileCountX = MapControl.width / 256 + 2;
        int tileCountY = MapControl.height / 256 + 2;
        double tlx, tly, brx, bry;

        MapControl.projection.TileToCoordinates(centerPosition.x - 1, centerPosition.y - 1, MapControl.zoom, out tlx, out tly);
        MapControl.projection.TileToCoordinates(centerPosition.x + tileCountX + 1, centerPosition.y + tileCountY + 1, MapControl.zoom, out brx, out bry);
        pendingOriginX = (float)tlx;
        pendingOriginY = (float)tly;
        pendingMaxX = (float)brx;
        pendingMaxY = (float)bry;
        pendingWidth = pendingMaxX - pendingOriginX;
        pendingHeight = pendingMaxY - pendingOriginY;

        if (OnGetElevation == null)
        {
            StartDownloadElevation(tlx, tly, brx, bry);
        }
        else
        {
            isLoading = true;
            OnGetElevation(tlx, tly, brx, bry);
        }

        if (OnElevationRequested != null) OnElevationRequested();
    }

    public void StartDownloadElevation(double left, double top, double right, double bottom)
    {
        // The value is clamped to the 16–100 range, so a value of 8 is raised to 16 and 150 is
        // lowered to 100.
        if (resolution < 16) resolution = 16;
        else if (resolution > 100) resolution = 100;

        string url = "https://sampleserver4.arcgisonline.com/ArcGIS/rest/services/Elevation/ESRI_Elevation_World/MapServer/" +
                     "exts/ElevationsSOE/ElevationLayers/1/GetElevationData" +
                     "?f=json" +
                     "&Rows=" + resolution +
                     "&Columns=" + resolution +
                     "&Extent=";

        // The extent is given in WGS84 latitude and longitude (wkid 4326). The invariant number
        // format keeps a dot as the decimal separator in any locale.
        url += DownloadRequest.EscapeUrlSegment("{\"spatialReference\":{\"wkid\":4326}," +
                                      "\"ymin\":" + bottom.ToString(MapGeometry.InvariantNumberFormat) + "," +
                                      "\"ymax\":" + top.ToString(MapGeometry.InvariantNumberFormat) + "," +
                                      "\"xmin\":" + left.ToString(MapGeometry.InvariantNumberFormat) + "," +
                                      "\"xmax\":" + right.ToString(MapGeometry.InvariantNumberFormat) + "}");

        request = new DownloadRequest(url);
        request.OnCompleted += ApiRequestComplete;
        textureSize = resolution;
    }
}
