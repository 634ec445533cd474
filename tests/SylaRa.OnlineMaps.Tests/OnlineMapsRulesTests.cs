using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on: GPX reading and writing, the services' answers parsed, URLs, tile math, JSON.</summary>
public class OnlineMapsRulesTests : IClassFixture<MapServicesFixture>
{
    private readonly MapServicesFixture services;

    public OnlineMapsRulesTests(MapServicesFixture services)
    {
        this.services = services;
    }

    private static string SampleGpx => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "test.gpx"));

    [Fact]
    public void GpxReadsWaypointsAndTracksAndWritesWhatItRead()
    {
        var gpx = GpxData.LoadGpx(SampleGpx);
        Assert.Equal("WelmeTor", gpx.Creator);
        Assert.Equal(new[] { "Opera House", "Circular Quay" }, gpx.ColorEntries.Select(w => w.Name));
        Assert.Equal(-33.8567844, gpx.ColorEntries[0].Latitude, 7);
        Assert.Equal(151.2152967, gpx.ColorEntries[0].Longitude, 7);
        Assert.Equal(12.5, gpx.ColorEntries[0].Elevation);
        Assert.Equal(3, gpx.LabelEntries.Single().Segments.Single().Points.Count);

        var written = gpx.ToString();
        Assert.Equal(written, GpxData.LoadGpx(written).ToString());
    }

    [Fact]
    public void TheTerrainsGpxDocumentWritesItsTrackPointsAsTrkpt()
    {
        var written = GpxDocument.ParseGpx(SampleGpx).ToString();
        Assert.Equal(3, GpxDocument.ParseGpx(written).DepthTestList.Single().Segments.Single().Points.Count);
    }

    [Fact]
    public void GpxWritesARoutesAndATracksExtensionsBeforeTheirPoints()
    {
        const string gpx = "<gpx version=\"1.1\" creator=\"t\"><rte><rtept lat=\"1\" lon=\"2\"/><extensions><r/></extensions></rte>"
            + "<trk><trkseg><trkpt lat=\"1\" lon=\"2\"/></trkseg><extensions><t/></extensions></trk></gpx>";
        foreach (var written in new[] { GpxDocument.ParseGpx(gpx).ToString(), GpxData.LoadGpx(gpx).ToString() })
        {
            Assert.Contains("<extensions><r /></extensions><rtept", written);
            Assert.Contains("<extensions><t /></extensions><trkseg", written);
        }
    }

    [Fact]
    public void GpxClampsCoordinatesAndReadsNothingFromWhatIsNotGpx()
    {
        var point = new GpxData.Waypoint(190, 95);
        Assert.Equal(-170, point.Longitude, 6);
        Assert.Equal(90, point.Latitude, 6);

        var gpx = GpxData.LoadGpx("this is not XML");
        Assert.Empty(gpx.ColorEntries);
        Assert.Empty(gpx.LabelEntries);
    }

    [Fact]
    public void TheTriangulatorSplitsATriangleAndASquare()
    {
        var triangle = new System.Collections.Generic.List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 4) };
        Assert.Equal(new[] { 0, 1, 2 }, PolygonTriangulator.TriangulatePolygon(triangle).Take(3).OrderBy(i => i));

        // two triangles that cover the square's 16 square units
        var square = new System.Collections.Generic.List<Vector2> { new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(0, 4) };
        var t = PolygonTriangulator.TriangulatePolygon(square);
        Func<int, float> area = k => Mathf.Abs((square[t[k + 1]].x - square[t[k]].x) * (square[t[k + 2]].y - square[t[k]].y) - (square[t[k + 2]].x - square[t[k]].x) * (square[t[k + 1]].y - square[t[k]].y)) / 2;
        Assert.Equal(16, area(0) + area(3));
    }

    [Fact]
    public void GeocodingAnswersAreReadAndAnAnswerWithoutResultsGivesNone()
    {
        var results = MapRequest.ParseGeocodeStatusResults(services.Server.Geocode("Opera House", null));
        var opera = results.Single();
        Assert.Equal("Bennelong Point, Sydney NSW 2000, Australia", opera.formattedAddress);
        Assert.Equal("Sydney Opera House", opera.name);
        Assert.Equal(151.2152967f, opera.coordinates.x, 5);
        Assert.Equal(-33.8567844f, opera.coordinates.y, 5);
        Assert.True(opera.northeast.y > opera.southwest.y);

        Assert.Null(MapRequest.ParseGeocodeStatusResults(services.Server.Geocode("Atlantis", null)));
        Assert.Null(MapRequest.ParseGeocodeStatusResults("<html>Service unavailable</html>"));
    }

    [Fact]
    public void SearchesForPlacesOpenNowAskForThem()
    {
        Assert.Contains("&opennow", RequestedUrl(() => PlacesSearch.CreateTextSearch("museum", "k", opennow: true)));
        Assert.Contains("&opennow", RequestedUrl(() => PlacesSearch.CreateNearbySearch3(new Vector2(2.33f, 48.86f), 500, "k", opennow: true)));
    }

    [Fact]
    public void PlacesAnswersAreReadAndAFailedSearchGivesNone()
    {
        var places = PlacesSearch.ParsePlaces(services.Server.PlaceSearch(null, "museum", "48.86,2.33", "5000"));
        var louvre = places.Single();
        Assert.Equal("Louvre Museum", louvre.Name);
        Assert.Contains("museum", louvre.Types);
        Assert.Equal(2.337644f, louvre.Location.x, 5);

        Assert.Null(PlacesSearch.ParsePlaces(services.Server.PlaceSearch("zoo", null, null, null)));
    }

    /// <summary>The URL that a request asks the services stand-in for.</summary>
    private string RequestedUrl(Action request)
    {
        PlayerLoop.Initialize();
        OnlineMaps.servicesUrl = services.Url;
        var rewrite = DownloadRequest.UrlRewriter;
        string sent = null;
        DownloadRequest.UrlRewriter = url => sent = rewrite(url);
        try
        {
            request();
        }
        finally
        {
            OnlineMaps.servicesUrl = null;
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null)) UnityEngine.Object.DestroyImmediate(root.gameObject);
        }
        return sent;
    }

    [Fact]
    public void ANearbySearchSendsItsKeywordAndNameEscaped()
    {
        var url = RequestedUrl(() => PlacesSearch.CreateNearbySearch(new Vector2(2.33f, 48.86f), 500, "k", keyword: "fish & chips", name: "Le Café", types: "cafe"));
        Assert.Contains("&keyword=fish%20%26%20chips&name=Le%20Caf%C3%A9", url);
    }

    [Fact]
    public void DirectionsAnswersGiveTheRoutesStepsAndDecodedPolylines()
    {
        var response = MapRequest2.TryWrapPlain(services.Server.Directions("-33.86,151.21", "Opera House"));
        var route = response.routes.Single();
        var steps = route.legs.Single().steps;
        Assert.Equal(4, steps.Length);
        Assert.Equal(151.21, steps[0].startLocation.x, 6);
        Assert.Equal(-33.8567844, steps[3].endLocation.y, 6);
        Assert.Equal(5, route.points.Length);
        Assert.Equal(-33.86, route.points[0].y, 5);
        Assert.Equal(151.2152967, route.points[4].x, 5);

        Assert.Empty(MapRequest2.TryWrapPlain(services.Server.Directions("Atlantis", "Opera House")).routes);
    }

    [Fact]
    public void ADirectionsRequestSendsItsDepartureTimeAsTheDepartureTime()
    {
        var url = RequestedUrl(() => MapRequest2.CreateXml(new MapRequest2.RequestOptions("Los Angeles", "Hollywood") { DepartureTime = 1700000000L }));
        Assert.Contains("&departure_time=1700000000", url);
        Assert.DoesNotContain("arrival_time", url);
    }

    [Fact]
    public void What3WordsAndAutocompleteRequestsEscapeTheTypedTextAndLeaveUnsetOptionsOut()
    {
        Assert.Contains("&addr=index.home.r%26f&", RequestedUrl(() => MapServiceRequest.BuildAutoSuggestRequest("k", "index.home.r&f")));
        Assert.EndsWith("&addr=index.home.r%26f", RequestedUrl(() => MapServiceRequest.BuildForwardGeocodeRequest("k", "index.home.r&f")));
        var options = new PlacesAutocompleteRequest.RequestOptions { ApiKey = "k" };
        Assert.EndsWith("/place/autocomplete/xml?sensor=false&input=cafe&key=k", RequestedUrl(() => PlacesAutocompleteRequest.CreateFromOptions("cafe", options)));
    }

    [Fact]
    public void AnArcGisElevationRequestAsksForTheAreaAroundTheView()
    {
        PlayerLoop.Initialize();
        var map = new GameObject("Map");
        var onlineMaps = map.AddComponent<OnlineMaps>();
        var elevations = map.AddComponent<OnlineMapsArcGISElevationManager>();
        elevations.map = onlineMaps;
        elevations.control = map.AddComponent<OnlineMapsTileSetControl>();
        onlineMaps.SetPositionAndZoom(151.2093, -33.8688, 15);
        onlineMaps.GetCorners(out var left, out var top, out var right, out var bottom);
        double[] area = null;
        OnlineMapsElevationManagerBase.OnGetElevation = (l, t, r, b) => area = new[] { l, t, r, b };
        try
        {
            elevations.RequestNewElevationData();
        }
        finally
        {
            OnlineMapsElevationManagerBase.OnGetElevation = null;
            UnityEngine.Object.DestroyImmediate(map);
        }
        // the view and a few tiles around it
        Assert.InRange(left - area[0], 0, 0.05);
        Assert.InRange(area[1] - top, 0, 0.05);
        Assert.InRange(area[2] - right, 0, 0.05);
        Assert.InRange(bottom - area[3], 0, 0.05);
    }

    [Fact]
    public void TheTooltipOfAHoveredDrawingElementIsDrawnAndTheElementIsNotDestroyed()
    {
        PlayerLoop.Initialize();
        var map = new GameObject("Map");
        var onlineMaps = map.AddComponent<OnlineMaps>();
        onlineMaps.control = map.AddComponent<OnlineMapsTileSetControl>();
        new MarkerTooltipLayer(onlineMaps);
        var destroyed = false;
        string drawn = null;
        var element = new PolylineLayer { Description = "Route 66", OnDestroyed = e => destroyed = true };
        MapMarkerHoverHandler.HoveredLabel = element.Description;
        MapMarkerHoverHandler.HoveredElement = element;
        MarkerTooltipLayer.CustomDrawHandler = (style, text, position) => drawn = text;
        try
        {
            onlineMaps.OnGUIAfter();
        }
        finally
        {
            MarkerTooltipLayer.CustomDrawHandler = null;
            MapMarkerHoverHandler.HoveredLabel = null;
            MapMarkerHoverHandler.HoveredElement = null;
            UnityEngine.Object.DestroyImmediate(map);
        }
        Assert.Equal("Route 66", drawn);
        Assert.False(destroyed);
    }

    [Fact]
    public void AQqPlaceSearchNamesItsNearbyOrRectangleBoundary()
    {
        var nearby = RequestedUrl(() => PlaceSearch.CreatePlaceSearchOne("k", "museum", new PlaceSearch.SearchArea(116.4, 39.9, 1000)));
        Assert.Contains("&keyword=museum&boundary=nearby(39.9,116.4,1000)", nearby);
        var rectangle = RequestedUrl(() => PlaceSearch.CreatePlaceSearchOne("k", "museum", new PlaceSearch.SearchArea(116.3, 39.8, 116.5, 40)));
        Assert.Contains("&keyword=museum&boundary=rectangle(39.8,116.3,40,116.5)", rectangle);
    }

    [Fact]
    public void RequestsGoToTheServicesAddressWithTheirPathAndQuery()
    {
        PlayerLoop.Initialize();
        OnlineMaps.servicesUrl = services.Url + "/";
        var rewrite = DownloadRequest.UrlRewriter;
        string sent = null;
        DownloadRequest.UrlRewriter = url => sent = rewrite(url);
        try
        {
            new MapRequest2("k", new Vector2(151.25f, -33.75f), "Hollywood").BuildDirectionsUrl();
            Assert.Equal(services.Url + "/maps/api/directions/xml?sensor=false&origin=-33.75,151.25&destination=Hollywood&key=k", sent);
            ElevationRequest.CreateFromPointSingle(new Vector2(2.5f, 48.25f), "k", null, null);
            Assert.Equal(services.Url + "/maps/api/elevation/xml?locations=48.25,2.5&key=k", sent);
            new MapRequest(-33.75, 151.25, "k").StartGeocodeRequest();
            Assert.EndsWith("&key=k&latlng=-33.75,151.25", sent);
        }
        finally
        {
            OnlineMaps.servicesUrl = null;
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null)) UnityEngine.Object.DestroyImmediate(root.gameObject);
        }
        Assert.Null(DownloadRequest.UrlRewriter);
    }

    [Fact]
    public void PlaceQueriesWriteTheLocationWithAPointInAnyCulture()
    {
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var query = new System.Text.StringBuilder();
            new GeocodeResource.NearbySearchOptions(151.25, -33.75, 500).AppendTo(query);
            Assert.StartsWith("&location=-33.75,151.25&radius=500", query.ToString());
        }
        finally
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ClearingTheCachesBeforeAnythingWasCachedEmptiesThem()
    {
        PlayerLoop.Initialize();
        var folder = Path.Combine(Path.GetTempPath(), "cache-" + Guid.NewGuid().ToString("N"));
        var cache = new GameObject("Cache").AddComponent<OnlineMapsCache>();
        cache.fileCacheLocation = OnlineMapsCache.CacheLocation.custom;
        cache.fileCacheCustomPath = folder;
        try
        {
            cache.ClearFileCache();
            cache.ClearCustomCache();
            Assert.Equal(0, cache.TileCacheSize);
            Assert.Equal(0, cache.CustomCacheSize);
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(cache.gameObject);
            // the atlases are written by the cache's worker: remove the folder once they are there
            for (var i = 0; i < 500 && Directory.Exists(folder) && Directory.GetFiles(folder).Length < 2; i++) System.Threading.Thread.Sleep(10);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void WebMercatorTilesAndQuadKeys()
    {
        // Web Mercator as the map uses it: tile coordinates of a pixel's centre (half a pixel of 256 added).
        var projection = OnlineMaps.instance?.projection ?? new MercatorProjection2();
        projection.CoordinatesToTile(0, 0, 1, out var tx, out var ty);
        Assert.Equal(1 + 0.5 / 256, tx, 9);
        Assert.Equal(1 + 0.5 / 256, ty, 9);
        projection.CoordinatesToTile(-180, 85.0511287798, 3, out tx, out ty);
        Assert.Equal(0.5 / 256, tx, 6);
        Assert.Equal(0.5 / 256, ty, 6);
        projection.CoordinatesToTile(151.2093, -33.8688, 15, out tx, out ty);
        Assert.Equal(30147, Math.Floor(tx));
        Assert.Equal(19663, Math.Floor(ty));
        projection.TileToCoordinates(tx - 0.5 / 256, ty - 0.5 / 256, 15, out var lng, out var lat);
        Assert.Equal(151.2093, lng, 6);
        Assert.Equal(-33.8688, lat, 6);
        Assert.Equal("213", GeoUtils.ToQuadKey(3, 5, 3));
        var points = GeoUtils.DecodePolylineVector2d("_p~iF~ps|U_ulLnnqC_mqNvxq`@");
        Assert.Equal(new[] { -120.2, -120.95, -126.453 }, points.Select(p => Math.Round(p.x, 3)));
        Assert.Equal(new[] { 38.5, 40.7, 43.252 }, points.Select(p => Math.Round(p.y, 3)));
    }

    [Fact]
    public void AVectorTilesMoveToReadsEachOfItsPoints()
    {
        // MoveTo (command 1) with two points, each a zigzag-encoded step: (5, 5), then (+3, -2)
        var points = TileArchive.DecodeGeometry(TileArchive.GeometryType.POINT, new System.Collections.Generic.List<uint> { 1 | 2 << 3, 10, 10, 6, 3 });
        Assert.Equal(new[] { "5,5", "8,3" }, points.Select(p => p.Single().X + "," + p.Single().Y));
    }

    [Fact]
    public void JsonIsDeserializedByNameAndAliasAndWhatIsNotJsonGivesNothing()
    {
        var document = JsonReader.Deserialize<Document>("{\"statusCode\":200,\"resourceSets\":[{\"resources\":[{\"elevations\":[12,15,-3],\"zoomLevel\":14}]}]}");
        Assert.Equal(200, document.StatusCode);
        Assert.Equal(new[] { 12, 15, -3 }, document.ResourceSets[0].Resources[0].Elevations);
        Assert.Equal(14, document.ResourceSets[0].Resources[0].ZoomLevel);
        Assert.Null(JsonReader.Deserialize<Document>("{\"statusCode\":200,"));
        Assert.Null(JsonReader.ParseNodeC("<xml/>"));
    }

    [Fact]
    public void ElevationAnswersFillANonSquareGridRowByRow()
    {
        Array grid = new short[3, 2];
        Assert.True(ElevationLoader.TryFillOneOrTwoDimensional("{\"elevations\":[1,2,3,4,5,6]}", ElevationLoader.ResponseFormat.json, ref grid));
        Assert.Equal(new short[,] { { 1, 4 }, { 2, 5 }, { 3, 6 } }, (short[,])grid);
    }

    [Fact]
    public void NearbySearchAsksForOpenPlacesOnlyWhenTold()
    {
        var url = new System.Text.StringBuilder();
        new PlacesSearch.MapQueryOptions(151.2, -33.87, 500) { Enabled2 = false }.AppendQuery(url);
        Assert.DoesNotContain("&opennow", url.ToString());
        PlayerLoop.Initialize();
        OnlineMaps.servicesUrl = services.Url + "/";
        var rewrite = DownloadRequest.UrlRewriter;
        string sent = null;
        DownloadRequest.UrlRewriter = u => sent = rewrite(u);
        try
        {
            PlacesSearch.CreateNearbySearch(new Vector2(151.2f, -33.87f), 500, "k", openNow: true);
            Assert.Contains("&opennow", sent);
        }
        finally
        {
            OnlineMaps.servicesUrl = null;
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null)) UnityEngine.Object.DestroyImmediate(root.gameObject);
        }
    }

    [Fact]
    public void NearbySearchTextIsEscapedInTheQuery()
    {
        var url = new System.Text.StringBuilder();
        new GeocodeResource.ForwardGeocodeQuery(151.2, -33.87, 500) { DataFilter = "fish & chips", Name = "Café" }.AppendTo(url);
        Assert.Contains("&keyword=fish%20%26%20chips&name=Caf%C3%A9", url.ToString());
    }
}
