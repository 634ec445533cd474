/*
 * Fetches a 32×32 grid of heights for the area around the visible map and stores it in the shared
 * elevation state. RequestNewElevationData computes a bounding box from the current tile position.
 * It then either starts a download through StartDownloadElevation or passes the box to an
 * OnGetElevation subscriber. The download callback fills elevationData, moves the pending bounds
 * into the active bounds, and updates and redraws the map. Only one request runs at a time:
 * elevationRequest and isLoading block new requests, and CancelCurrentElevationRequest clears
 * both.
 */
using UnityEngine;

/// <summary>
/// Class responsible for getting elevation from Bing Maps API.
/// </summary>
[AddComponentMenu("SylaRa/Online Maps/Elevations/Bing Maps")]
[BindingAttribute2("Bing Maps Elevations", typeof(OnlineMapsControlBaseDynamicMesh), "Elevations")]
public class OnlineMapsBingMapsElevationManager : OnlineMapsSinglePartElevationManager<OnlineMapsBingMapsElevationManager>
{
    /// <summary>
    /// Bing Maps API key.
    /// </summary>
    public string bingAPI = "";

    /// <summary>
    /// The download in progress; while it is non-null, RequestNewElevationData returns without
    /// starting another.
    /// </summary>
    private ElevationLoader elevationRequest;

    private void OnElevationRequestComplete(string response)
    {
        try
        {
            SavePreviousData();
            bool isNewData = false;
            // The grid is allocated only on the first response and reused later, so a failed parse
            // leaves the previous heights in place.
            if (elevationData == null)
            {
                elevationData = new short[32, 32];
                isNewData = true;
            }

            System.Array data = elevationData;
            if (ElevationLoader.TryFillOneOrTwoDimensional(response, ElevationLoader.ResponseFormat.json, ref data))
            {
                dataOriginX = pendingOriginX;
                dataOriginY = pendingOriginY;
                dataWidth = pendingWidth;
                dataHeight = pendingHeight;
                columnCount = 32;
                rowCount = 32;
                UpdateElevationRange();
                if (OnElevationUpdated != null) OnElevationUpdated();
                ControlUpdater.UpdateControl();
            }
            else
            {
                // With no earlier data, the bounds are still set so the empty grid maps to the
                // requested area.
                if (isNewData)
                {
                    dataOriginX = pendingOriginX;
                    dataOriginY = pendingOriginY;
                    dataWidth = pendingWidth;
                    dataHeight = pendingHeight;
                    columnCount = 32;
                    rowCount = 32;
                }

                Debug.LogWarning(response);
                if (OnElevationFails != null) OnElevationFails(response);
            }

            // Cleared so the next RequestNewElevationData is not blocked.
            elevationRequest = null;
        }
        catch (System.Exception exp)
        {
            Debug.Log(exp.Message + "\n" + exp.StackTrace);
            elevationRequest = null;
            if (OnElevationFails != null) OnElevationFails(exp.Message);
        }

        // Runs after success, failure and exceptions alike.
        MapControl.Redraw();
    }

    /// <summary>
    /// Cancels the current elevation request.
    /// </summary>
    public override void CancelCurrentElevationRequest()
    {
        isLoading = false;
        if (elevationRequest != null)
        {
            elevationRequest.Release();
            elevationRequest = null;
        }
    }

    /// <summary>
    /// Gets elevation data for the current range of map.
    /// </summary>
    public override void RequestNewElevationData()
    {
        base.RequestNewElevationData();
        if (elevationRequest != null || isLoading) return;

        lastTilePosition = tilePosition;

        // Counts 256-pixel tiles across the control plus two; a 1024×768 control gives 6 by 5.
        int tilesWidth = MapControl.width / 256 + 2;
        int tilesHeight = MapControl.height / 256 + 2;

        double xx1, yy1;
        // The top-left corner sits one tile outside the current tile position.
        MapControl.projection.TileToCoords(tilePosition.x - 1, tilePosition.y - 1, MapControl.zoom, out xx1, out yy1);

        double xx2, yy2;
        // The bottom-right corner is tilesWidth+1 tiles to the right and tilesHeight+1 tiles
        // below, which adds a margin on every side.
        MapControl.projection.TileToCoords(tilePosition.x + tilesWidth + 1, tilePosition.y + tilesHeight + 1, MapControl.zoom, out xx2, out yy2);

        pendingOriginX = (float)xx1;
        pendingOriginY = (float)yy1;
        pendingMaxX = (float)xx2;
        pendingMaxY = (float)yy2;

        // The extents are in the units TileToCoords returns and become the active width and height
        // once a response arrives.
        pendingWidth = pendingMaxX - pendingOriginX;
        pendingHeight = pendingMaxY - pendingOriginY;

        if (OnGetElevation == null)
        {
            StartDownloadElevation(xx1, yy1, xx2, yy2);
        }
        else
        {
            // With a subscriber, isLoading stays set until CancelCurrentElevationRequest clears
            // it.
            isLoading = true;
            OnGetElevation(xx1, yy1, xx2, yy2);
        }

        if (OnElevationRequested != null) OnElevationRequested();
    }

    /// <summary>
    /// Initialization.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // Warns only when neither this component nor the key manager supplies a Bing Maps key.
        if (string.IsNullOrEmpty(bingAPI) && !OnlineMapsKeyManager.BingMapsEnabled) Debug.LogWarning("Missing Map / Key Manager / Bing Maps API key.");
    }

    /// <summary>
    /// Gets elevation data for this range.
    /// </summary>
    /// <param name="x1">Longitude Left</param>
    /// <param name="y1">Latitude Top</param>
    /// <param name="x2">Longitude Right</param>
    /// <param name="y2">Latitude Bottom</param>
    public void StartDownloadElevation(double x1, double y1, double x2, double y2)
    {
        elevationRequest = ElevationLoader.CreateBoundedSourceByName(bingAPI, x1, y1, x2, y2, 32, 32, ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat.json);
        // Completion is handled by OnElevationRequestComplete, which clears this field.
        elevationRequest.ResultCallback += OnElevationRequestComplete;
    }
}
