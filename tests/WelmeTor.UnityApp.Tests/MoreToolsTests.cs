using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace WelmeTor.UnityApp.Tests
{
    // The user's tools that take more than a click (--drag, --option, --text) on the data-layer folder of two walls of
    // ToolsTests. The session's server address is this machine's port 9524, as the app names it: these tests share it
    // with the collaboration tests, one at a time.
    [Collection("Session server")]
    public class MoreToolsTests
    {
        private static (int exit, string output) WithSessionServer(params string[] args)
        {
            using (var session = new SessionServer.SessionServer("127.0.0.1", 9524))
            {
                session.Start();
                return ToolsTests.Viewer(args);
            }
        }

        [Fact]
        public void TheCommentToolPinsAnIssueAtTheClickedPointWithItsUploadedScreenshot()
        {
            // a project that has had a session: the viewer's start writes its thumbnail into the session folder
            var folder = ToolsTests.WallsFolder();
            Directory.CreateDirectory(Path.Combine(folder, "session"));
            var (exit, output) = WithSessionServer("--welmetor-folder-name=" + folder, "--tool=Comment", "--click=960,540", "--text=Crack");
            Assert.True(exit == 0, output);
            // the click opens the document editor on the photo, located by the level below the camera
            Assert.Contains("[actions]   document editor open on a 1920 x 1080 screenshot, location 'Located Level 2'", output);
            Assert.Contains("[actions]   ugc Issue ", output);
            Assert.Contains("pin of 'Crack' at (2.0, 0.6, 4.0)", output);
            Assert.Matches(@"screenshot http://127\.0\.0\.1:9524/project/welmetor-tools-tests-\w+/resource/\w+\.jpg: \d+ bytes, JPEG image 1920 x 1080", output);
            var thumbnail = File.ReadAllBytes(Path.Combine(folder, "session", "ProjectThumbnail.jpg"));
            Assert.True(thumbnail[0] == 0xFF && thumbnail[1] == 0xD8, output);
            Assert.Contains("ProjectThumbnail.jpg: " + thumbnail.Length + " bytes, JPEG image 1920 x 1080", output);
        }

        [Fact]
        public void ADataLayerFolderKeepsItsViewsAfterAComment()
        {
            // the comment's post leaves the app's data.vrc in the folder, which stays a data-layer folder
            var folder = ToolsTests.WallsFolder();
            Assert.Contains("[actions]   ugc Issue ", WithSessionServer("--welmetor-folder-name=" + folder, "--tool=Comment", "--click=960,540", "--text=Crack").output);
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + folder, "--page=Views", "--choose=Front");
            Assert.True(exit == 0, output);
            Assert.Contains("[page] Views: Clear Section Cut, Front", output);
        }

        [Fact]
        public void TheScreenshotToolKeepsThePhotoAsAnIssueWhereTheCameraStands()
        {
            var (exit, output) = WithSessionServer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=ScreenShot", "--click=960,540", "--text=Front");
            Assert.True(exit == 0, output);
            var camera = Regex.Match(output, @"local user in the model: True, camera at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)").Groups;
            Assert.Contains(string.Format("pin of 'Front' at ({0}, {1}, {2})", camera[1], camera[2], camera[3]), output);
            // the desktop camera is a perspective one
            Assert.Contains("\"CameraProjection\":\"persp\"", output);
            var uri = Regex.Match(output, @"screenshot (http://\S+\.jpg): ").Groups[1].Value;
            Assert.True(uri != "", output);
        }

        [Fact]
        public void ACommentNeedsAPointOnTheModelAndTheSessionServerToKeepItsPhoto()
        {
            // no session server: the photo's upload fails and no issue is made
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=Comment", "--click=10,10;960,540", "--text=Crack");
            Assert.True(exit == 0, output);
            Assert.Contains("[actions]   dialogue: Invalid location", output);
            Assert.Contains("[actions]   dialogue: Comment Creation has failed.", output);
            Assert.DoesNotContain("ugc Issue", output);
        }

        [Fact]
        public void TheDocumentEditorWantsATitleAndKeepsTheToolWhileItIsOpen()
        {
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=Comment", "--click=960,540", "--text=", "--keys=Escape:1");
            Assert.True(exit == 0, output);
            Assert.Contains("[actions]   dialogue: Title is required for None Issues.", output);
            // Escape returns to the default tool only once the editor is closed
            Assert.Matches(@"key Escape held 1 frames.*\n.*camera at .*, tool Comment", output);
            Assert.DoesNotContain("ugc Issue", output);
        }

        [Fact]
        public void FreeHandAnnotationDrawsAStrokeOnTheModelAndKeepsItAsAnAnnotation()
        {
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=FreeHandAnnotation", "--option=DrawProjected=true", "--drag=900,520;960,540;1020,560");
            Assert.True(exit == 0, output);
            Assert.Contains("[actions]   ugc AnnotationFreehand ", output);
            // the stroke lies 1 cm before the high wall's face
            Assert.Matches(@"shown by .*, 1 strokes: \d+ points from \([-\d.]+, [-\d.]+, 4\.0\) to \([-\d.]+, [-\d.]+, 4\.0\)", output);
        }

        [Fact]
        public void AFreeHandStrokePressedAndReleasedOffTheModelKeepsOnlyItsPointsOnTheModel()
        {
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=FreeHandAnnotation", "--option=DrawProjected=true", "--drag=10,10;900,520;1020,560;10,10");
            Assert.True(exit == 0, output);
            // no point at the world's origin where the pointer missed the model
            Assert.Matches(@"shown by .*, 1 strokes: \d+ points from \([-\d.]+, [-\d.]+, 4\.0\) to \([-\d.]+, [-\d.]+, 4\.0\)", output);
        }

        [Fact]
        public void AStoredFreeHandAnnotationIsShownWhereItWasDrawnAndOneOlderThanTheOffsetGetsTheOptimizersOffset()
        {
            // the house (scene and optimizer offsets both (2, 1.5, 2)); a stroke of this version and one of no version
            var project = ViewerTests.ObjProject();
            Directory.CreateDirectory(Path.Combine(project, "session"));
            using (var db = new WelmeTor.SQLite.SQLiteConnection(Path.Combine(project, "session", "ugc.vrc")))
            {
                db.Execute("create table ugc (_id varchar primary key, uid varchar, type varchar, parameters varchar, updateTime varchar, disabled integer)");
                foreach (var (id, props) in new[] { ("new", "{\"version\":\"1.0\"}"), ("old", "{}") })
                    db.Execute("insert into ugc values (?, 'bob', 'AnnotationFreehand', ?, '2026-01-01 10:00:00', 0)", id, "{\"CoordLists\":[[0,0,0,1,0,0]],\"props\":" + props + "}");
            }
            var (exit, output) = ToolsTests.Viewer("--welmetor-standalone", "--factory", "--welmetor-folder-name=" + project, "--tool=Inspector", "--click=960,540");
            Assert.True(exit == 0, output);
            Assert.Matches(@"AnnotationFreehand new: .*\n.*1 strokes: 2 points from \(0\.0, 0\.0, 0\.0\) to \(1\.0, 0\.0, 0\.0\)", output);
            Assert.Matches(@"AnnotationFreehand old: .*\n.*1 strokes: 2 points from \(2\.0, 1\.5, 2\.0\) to \(3\.0, 1\.5, 2\.0\)", output);
        }

        [Fact]
        public void CreateAndPlacePlacesTheChosenLibraryItemAtTheClickOnly()
        {
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=CreateAndPlace", "--option=CreateAndPlaceSelection=Furniture/Table", "--click=960,540");
            Assert.True(exit == 0, output);
            Assert.Contains("ugc PlacedPrefab", output);
            Assert.Contains("\"Prefab\":\"Furniture/Table/0\",\"x\":2.0", output);
            Assert.Contains("shown by PlacedPrefab at (2.0, 0.6, 4.0)", output);
            // with no item chosen, a click places nothing
            (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=CreateAndPlace", "--click=960,540");
            Assert.True(exit == 0, output);
            Assert.DoesNotContain("PlacedPrefab", output);
        }

        [Fact]
        public void SunPlacementTurnsTheSunWithTheDrag()
        {
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=SunPlacement", "--drag=960,540;960,480;960,400;900,300");
            Assert.True(exit == 0, output);
            var sun = Regex.Match(output, @"sun elevation ([-\d.]+), compass ([-\d.]+): light from \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)").Groups;
            Assert.True(sun[0].Success, output);
            Assert.True(float.Parse(sun[1].Value, System.Globalization.CultureInfo.InvariantCulture) > 0, output);
            Assert.True(float.Parse(sun[4].Value, System.Globalization.CultureInfo.InvariantCulture) > 0, output);
        }

        [Fact]
        public void ADragFromAFaceTurnedFromTheSunMovesTheSunLinesStart()
        {
            // the low wall's top, which the level sun's light runs along: the sphere marks the line's start, which the
            // drag moves; the sun turns a little, the way the mouse went
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=SunPlacement", "--drag=960,350;980,350");
            Assert.True(exit == 0, output);
            Assert.Contains("  Sphere [MeshFilter", output);
            var compass = float.Parse(Regex.Match(output, @"sun elevation [-\d.]+, compass ([-\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.True(compass < 0 && compass > -10, output);
        }

        [Fact]
        public void ThePresentationPointerShowsWhatTheMouseIsOverWhileThePointerModeIsOn()
        {
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=Inspector", "--option=PointerMode=true", "--click=960,540");
            Assert.True(exit == 0, output);
            // the laser ends 5 cm before the high wall's face, at most 3 m long
            Assert.Contains("[actions]   presentation pointer of the local user from (2.0, 1.8, 1.3) to (2.0, 0.6, 4.0)", output);
        }

        [Fact]
        public void ThePresentationPointersIndicatorTakesTheUsersColor()
        {
            var (exit, output) = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--option=PointerMode=true", "--click=960,540");
            Assert.True(exit == 0, output);
            // the indicator's shader tint is the user's color, as the laser's end
            var pointer = Regex.Match(output, @"presentation pointer of the local user .*, color (RGBA\(.*\)), indicator tint (RGBA\(.*\))");
            Assert.True(pointer.Success, output);
            Assert.Equal(pointer.Groups[1].Value, pointer.Groups[2].Value);
        }
    }
}
