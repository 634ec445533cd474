using System;
using System.IO;
using System.Linq;
using System.Reflection;
using WelmeTor.BIM;
using WelmeTor.FileStream;
using Xunit;
using Vector3 = WelmeTor.FileStream.Vector3;

namespace WelmeTor.UnityApp.Tests
{
    // The user's UI pages in the viewer part (--page=NAME --choose=ITEM) on a data-layer folder, beside ToolsTests'
    // grid/level, views and info pages.
    public class UIPagesTests
    {
        private static (int exit, string output) Viewer(params string[] args) => ToolsTests.Viewer(args);

        // A data-layer folder with two walls (Revit elements 41 and 42, 4 m apart), each in its own layer (the
        // collection of its Revit category, as the Revit exporter writes it).
        private static string LayersFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "welmetor-pages-tests-" + Guid.NewGuid().ToString("N"));
            var projectId = Guid.NewGuid();
            var material = new WelmeTor.FileStream.Material { Id = Guid.NewGuid(), Name = "Concrete", Color = new Color(0.8f, 0.8f, 0.8f, 1f), Opacity = 1 };
            using (var resources = new Resources(folder))
            {
                resources.AddOrUpdate(new[] { material });
                resources.AddOrUpdate(new BimData[] { new Project(projectId, "Walls.rvt") { Id = projectId } });
                foreach (var (id, layer, z) in new[] { ("41", "Walls", 0f), ("42", "Curtain Panels", 4f) })
                {
                    var mesh = new TriangleMesh(Guid.NewGuid());
                    for (var i = 0; i < 8; i++)
                    {
                        mesh.Vertices.Add(new Vector3((i & 1) * 4, (i >> 1 & 1) * 3, z + (i >> 2 & 1) * 0.2f));
                        mesh.Normals.Add(new Vector3(0, 0, 1));
                        mesh.UV.Add(new WelmeTor.FileStream.Vector2(0, 0));
                    }
                    mesh.Indices.AddRange(new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6 });
                    var collection = new Collection(projectId, layer) { Name = layer, Context = "Layer" };
                    var element = new Element(projectId, id);
                    // (BimDataType stands in two referenced assemblies: the method's own parameter type names it)
                    var addId = typeof(Element).GetMethod("AddId");
                    addId.Invoke(element, new[] { Enum.Parse(addId.GetParameters()[0].ParameterType, "Collection"), collection.Id });
                    collection.ElementIds.Add(element.Id);
                    resources.AddOrUpdate(new[] { mesh });
                    resources.AddOrUpdate(new[] { new TriangleMeshInstance(Guid.NewGuid(), mesh.Id, material.Id, element.Id) });
                    resources.AddOrUpdate(new BimData[] { element, collection });
                }
            }
            return folder;
        }

        [Fact]
        public void HidingALayerOnTheLayersPageHidesItsObjects()
        {
            var (exit, output) = Viewer("--welmetor-folder-name=" + LayersFolder(), "--page=Layers", "--choose=Walls");
            Assert.True(exit == 0, output);
            Assert.Contains("[page] Layers: Walls, Curtain Panels; 2 of 2 renderers active", output);
            Assert.Contains("[page] Layers: Walls (hidden), Curtain Panels; 1 of 2 renderers active", output);
        }

        [Fact]
        public void TheSettingsPageSwitchesTheUnitsOfAMeasurementAndTheQuality()
        {
            // metric units, then a two-point measurement (imperial by default: ToolsTests)
            var (exit, output) = Viewer("--welmetor-folder-name=" + LayersFolder(), "--page=Settings", "--choose=User/Use Metric System", "--tool=TwoPointsMeasurement", "--click=960,540;960,350");
            Assert.True(exit == 0, output);
            Assert.Contains("Use Metric System (on) | Use Imperial System", output);
            Assert.Matches(@"ruler \d+\.\d{3}m from", output);
            // the second language (the app's Japanese string table): the page's texts, a text it lacks stays English
            (exit, output) = Viewer("--welmetor-folder-name=" + LayersFolder(), "--welmetor-language=ja", "--page=Settings", "--choose=Graphics/Quality");
            Assert.True(exit == 0, output);
            Assert.Contains("[page] Settings (Japanese) shows: グラフィック (on) | カメラ | ユーザー | マルチ | レンダリングモード: | 標準 | スケッチ | X線 | 高品質 (on)", output);
            Assert.Contains("オプション: High Quality:", output);
            Assert.Contains("Session/RenderingMode=4", output);
        }

        [Fact]
        public void AStringTablesQuotedValueKeepsItsComma()
        {
            var table = UnityEngine.ScriptableObject.CreateInstance<StringLocale>();
            table.language = UnityEngine.SystemLanguage.French;
            table.csv = new UnityEngine.TextAsset("Save,\"Enregistrer, fermer\"");
            table.LoadFromCsv();
            Assert.Equal("Enregistrer, fermer", StringLocale.Localize("Save", UnityEngine.SystemLanguage.French));
        }

        [Fact]
        public void TheIssuesCommentPageShowsEachRepliesAuthorAndText()
        {
            // the page's reply box, as its start sets it up, then a reply as the hub's comments add it
            UnityPlayer.Parts.UIFromCodePart.RegisterPlaceholders();
            var box = new UnityEngine.GameObject("Chat", typeof(UnityEngine.RectTransform));
            var header = new UnityEngine.GameObject("Comments").AddComponent<UI.UIIssueHubCommentsHeader>();
            typeof(UI.UIIssueHubCommentsHeader).GetField("_ChatVerticalBox", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(header, box);
            typeof(UI.UIIssueHubCommentsHeader).GetMethod("SetUpReplyBox", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(header, null);
            header.replyList.Add(new CommentType { CommentAuthor = "ada@example.com", Comment = "Moved the duct" });
            var texts = box.GetComponentsInChildren<UIFromCode.VRUITextBinding>(true).Select(t => t.TextComponent.text).ToArray();
            Assert.Equal(new[] { "ada@example.com:", "Moved the duct" }, texts);
        }

        [Fact]
        public void TheBottomPanelsToolsDropDownSwitchesTheTool()
        {
            // the tools button opens the drop down (UIToolDropDown), whose button switches the tool and closes it
            var (exit, output) = Viewer("--welmetor-folder-name=" + LayersFolder(), "--page=BottomPanel", "--choose=Tools/Section cut");
            Assert.True(exit == 0, output);
            Assert.Contains("[page] BottomPanel: Home, Teleport, Inspect, Tools (on); tools' drop down closed; tool SectionCut, user in the model", output);
        }

        [Fact]
        public void TheMinimapsZoomIsBoundedByTheScenesSize()
        {
            // the scene's size (the walls, 4.2 m deep, as the live link's Builder hands it over) bounds the zoom out:
            // log2(4.2 * 1.5); the tiles around the camera at that level
            var (exit, output) = Viewer("--welmetor-folder-name=" + LayersFolder(), "--page=Minimap", "--choose=Zoom Out/Zoom Out");
            Assert.True(exit == 0, output);
            Assert.Contains("[page] Minimap: scale level 2.655352, 4 tiles ([TopdownCamera][3][(0, 0, -1)]", output);
        }

        [Fact]
        public void TheTrialBannerShowsTheDaysLeftThatTheLauncherPassesAndOtherwiseNothing()
        {
            var (exit, output) = Viewer("--welmetor-folder-name=" + LayersFolder(), "--welmetor-trial=12", "--page=TrialBanner", "--choose=purchase");
            Assert.True(exit == 0, output);
            Assert.Contains("[page] TrialBanner: shows 'Your license will expire in <b>12</b> day(s). Click here to purchase.'", output);
            Assert.Contains("OpenURL: https://vendor.example/purchase/", output);
            // no trial days: no banner, nothing to click
            (exit, output) = Viewer("--welmetor-folder-name=" + LayersFolder(), "--page=TrialBanner", "--choose=purchase");
            Assert.True(exit == 0, output);
            Assert.Contains("[page] TrialBanner: hidden", output);
            Assert.DoesNotContain("OpenURL", output);
        }

        [Fact]
        public void TheStandAloneTutorialTurnsItsPages()
        {
            var (exit, output) = Viewer("--welmetor-folder-name=" + LayersFolder(), "--welmetor-standalone", "--page=Tutorial", "--choose=Next/Next/Previous");
            Assert.True(exit == 0, output);
            Assert.Contains("[page] Tutorial: page 2 / 3, shows Page 2, Page Number, Next, Previous, Close", output);
        }

        [Fact]
        public void TheLoadingCoverShowsWhileTheModelLoadsUntilTheLocalUserHasStarted()
        {
            // BIMManager's own loader raises the loading's start; the local user (the tool's) ends it a second later
            var (exit, output) = Viewer("--welmetor-folder-name=" + ViewerTests.ObjProject(), "--factory", "--covers", "--tool=Inspector", "--session-frames=1000");
            Assert.True(exit == 0, output);
            var shown = output.IndexOf("[covers] shown: Loading\n", StringComparison.Ordinal);
            Assert.True(shown >= 0 && shown < output.IndexOf("[VRC BIM Manager] Scene built from file", StringComparison.Ordinal), output);
            Assert.True(output.IndexOf("[covers] shown: none", StringComparison.Ordinal) > output.IndexOf("[VRCUI.CoverPage] ToggleLoading : False", StringComparison.Ordinal), output);
        }

        [Fact]
        public void AMeasurementInImperialUnitsIsFeetAndInchesToTheSixteenth()
        {
            foreach (var (meters, shown) in new[] { ("1", "3' - 3 3/8\""), ("0.1", "3 15/16\""), ("", "0'") })
            {
                var text = meters;
                FractionConverter.ReformatForFeetAndInches(ref text, true);
                Assert.Equal(shown, text);
            }
        }
    }
}
