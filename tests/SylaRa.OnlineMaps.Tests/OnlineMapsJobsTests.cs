using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using WelmeTor.MapServices;
using Xunit;

/// <summary>The player's jobs: each example runs in the OnlineMaps part's scene against the map-services stand-in.</summary>
public class OnlineMapsJobsTests : IClassFixture<MapServicesFixture>
{
    /// <summary>
    /// The printed numbers use '.', so they are parsed the same on any machine culture.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    private readonly MapServicesFixture services;

    public OnlineMapsJobsTests(MapServicesFixture services)
    {
        this.services = services;
    }

    private static double[] Numbers(string text, string pattern)
    {
        var match = Regex.Match(text, pattern);
        Assert.True(match.Success, "Not found: " + pattern + "\n" + text);
        // Group 0 is the whole match, so one number is taken per capture group from 1 on.
        var result = new double[match.Groups.Count - 1];
        for (var i = 1; i < match.Groups.Count; i++) result[i - 1] = double.Parse(match.Groups[i].Value, Invariant);
        return result;
    }

    /// <summary>
    /// A minus sign, digits and dots only: no exponent or thousands separator.
    /// </summary>
    private const string Number = @"(-?[0-9.]+)";

    [Fact]
    public void MarkersMoveAlongTheViewsDiagonalAndTheTilesComeFromTheServices()
    {
        var text = services.RunPart("--example=MoveMarkersExample");
        var view = Numbers(text, @"view \(" + Number + ", " + Number + @"\) - \(" + Number + ", " + Number + @"\)");
        var marker = Numbers(text, @"Markers: 1\s+'' at \(" + Number + ", " + Number + @"\)");
        // The marker's fraction across the view in x and in y; equal fractions put it on the
        // view's diagonal.
        var tx = (marker[0] - view[0]) / (view[2] - view[0]);
        var ty = (marker[1] - view[1]) / (view[3] - view[1]);
        Assert.InRange(tx, 0, 1);
        Assert.InRange(Math.Abs(tx - ty), 0, 0.005);
        // At 2 decimals the marker must not sit at the centre, so it has moved.
        Assert.NotEqual(0.5, tx, 2);
        // the view's 49 tiles and the 18 of the five levels above them that the map's renderer asks for
        Assert.Matches(@"Tiles: 67 \(67 loaded\)", text);
        // 49 = 7 * 7; 49 + 18 = 67, and every request must have succeeded.
        Assert.Matches(@"67 tile requests, 67 with code 200", text);
    }

    [Fact]
    public void TheMapsRendererDrawsTheLoadedTilesIntoTheMapsTexture()
    {
        var text = services.RunPart("--example=MoveMarkersExample");
        // the services' colours (a shaded cell) of the centre's tile 30147/19663 at zoom 15, and at the texture's bottom-left
        // corner of tile 30145/19665, two tiles left of and below the centre
        Assert.Contains("Map texture: 1024x1024, centre RGBA(139, 119, 175, 255), corner RGBA(65, 65, 175, 255)", text);
    }

    [Fact]
    public void GpxExampleReadsTheGpxFileAndWritesANewDocument()
    {
        // A fresh folder for each run, since the example reads test.gpx from the current
        // directory.
        var folder = Path.Combine(Path.GetTempPath(), "gpx-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "test.gpx"), Path.Combine(folder, "test.gpx"));
        var cwd = Environment.CurrentDirectory;
        string text;
        try
        {
            Environment.CurrentDirectory = folder;
            text = services.RunPart("--example=GPXExample");
        }
        finally
        {
            // The current directory is process-wide, so it is put back even if the run fails.
            Environment.CurrentDirectory = cwd;
            Directory.Delete(folder, true);
        }
        Assert.Contains("<gpx version=\"1.1\" creator=\"WelmeTor\"><metadata><name>Harbour walk</name>", text);
        Assert.Contains("<author><name>WelmeTor</name></author>", text);
        Assert.Contains("<trkpt lat=\"-33.859\" lon=\"151.213\"><ele>6</ele><time>2024-05-01T08:05:00Z</time></trkpt>", text);
        Assert.Contains("<author><name>SylaRa</name><email id=\"support\" domain=\"maps-vendor.example\" /></author>", text);
        Assert.Contains("<wpt lat=\"12\" lon=\"31\"><desc>Point 1</desc><extensions><myField>Point 1_1</myField></extensions></wpt>", text);
    }

    [Fact]
    public void AClickDrawsACircleAroundANewMarker()
    {
        var text = services.RunPart("--example=DrawCircleAroundMarker", "--click=1100,600");
        var click = Numbers(text, @"Click at \(1100, 600\): \(" + Number + ", " + Number + @"\)");
        var marker = Numbers(text, @"'Marker 0' at \(" + Number + ", " + Number + @"\)");
        // The new marker sits where the click fell, to 4 decimals.
        Assert.Equal(click[0], marker[0], 4);
        Assert.Equal(click[1], marker[1], 4);
        Assert.Contains("Drawing elements: 1\n  PolygonMeshDrawing, 32 points", text.Replace("\r", ""));
    }

    [Fact]
    public void AClickFindsTheNameOfTheNearestPlace()
    {
        var text = services.RunPart("--example=FindLocationNameExample", "--field=googleAPIKey=demo", "--click=1100,600");
        var click = Numbers(text, @"Click at \(1100, 600\): \(" + Number + ", " + Number + @"\)");
        // The request gives latitude first, so asked[0] pairs with the click's second number and
        // asked[1] with its first.
        var asked = Numbers(text, @"/maps/api/geocode/xml\?sensor=false&key=demo&latlng=" + Number + "," + Number + " -> 200");
        Assert.Equal(click[1], asked[0], 4);
        Assert.Equal(click[0], asked[1], 4);
        Assert.Contains("\nMrs Macquaries Rd, Sydney NSW 2000, Australia\n", text.Replace("\r", ""));
    }

    [Fact]
    public void PlacesSearchMarksTheFoodPlacesNearTheLocationAndZoomsToThem()
    {
        var text = services.RunPart("--example=FindPlacesExample", "--field=apiKey=demo");
        Assert.Contains("Markers: 1\n  'Harbour Bridge Cafe' at (151.208984, -33.855804)", text.Replace("\r", ""));
        Assert.Contains("&location=-33.8670539855957,151.195739746094&radius=5000&types=food -> 200", text);
        Assert.Matches(@"Map: position \(151\.20898\d, -33\.8558\d+\)", text);
    }

    [Fact]
    public void DirectionsDrawTheRouteAndPutTheCarAtItsStart()
    {
        var text = services.RunPart("--example=MoveMarkerOnRouteExample", "--field=googleAPIKey=demo", "--lng=-118.3", "--lat=34.08", "--zoom=12");
        Assert.Contains("/maps/api/directions/xml?sensor=false&origin=Los%20Angeles&destination=Hollywood&key=demo -> 200", text);
        Assert.Contains("Drawing elements: 1\n  PolylineLayer, 5 points", text.Replace("\r", ""));
        var car = Numbers(text, @"'Car' at \(" + Number + ", " + Number + @"\)");
        Assert.InRange(car[0], -118.3216, -118.2427);
        Assert.InRange(car[1], 34.0536, 34.1342);
    }

    [Fact]
    public void AClickAsksForTheElevationThere()
    {
        var text = services.RunPart("--example=GetElevationExample", "--click=1100,600");
        var click = Numbers(text, @"Click at \(1100, 600\): \(" + Number + ", " + Number + @"\)");
        // Latitude first, each value rounded to 5 decimals, the precision the server's answer is
        // compared at.
        var expected = MapServer.ElevationAt(Math.Round(click[1], 5), Math.Round(click[0], 5));
        // The elevation is the number on the line just before "Map:"; \r? allows Windows line
        // endings.
        var printed = Numbers(text, @"\n" + Number + @"\r?\nMap:");
        Assert.Equal(expected, printed[0], 2);
    }
}
