using Xunit;

namespace WelmeTor.UnityApp.Tests
{
    // The documents' page (UIDocsPage) on the data-layer folder of two walls of ToolsTests, after the comment tool made
    // an issue: its photo goes to the session's server on this machine's port 9524, shared with the collaboration tests.
    [Collection("Session server")]
    public class DocsAndFollowTests
    {
        [Fact]
        public void ChoosingAnIssueOnTheDocsPageMovesTheCameraToItsViewpoint()
        {
            (int exit, string output) result;
            using (var session = new SessionServer.SessionServer("127.0.0.1", 9524))
            {
                session.Start();
                // the camera steps back (S) after the post, then the issue is chosen
                result = ToolsTests.Viewer("--welmetor-folder-name=" + ToolsTests.WallsFolder(), "--tool=Comment", "--click=960,540", "--text=Crack",
                    "--keys=S:100", "--page=Docs", "--choose=Crack");
            }
            var (exit, output) = result;
            Assert.True(exit == 0, output);
            Assert.Contains("[page] Docs: 0 documents: ;", output);
            var listed = System.Text.RegularExpressions.Regex.Match(output, @"\[page\] Docs: 1 documents: #1 Crack \(None, Open\); camera at (.*) looking").Groups[1].Value;
            var stepped = System.Text.RegularExpressions.Regex.Match(output, @"\[page\] Docs: camera at (.*) looking").Groups[1].Value;
            var chosen = System.Text.RegularExpressions.Regex.Match(output, @"chose Crack\n(?:.*\n)*?\[page\] Docs: 1 documents: #1 Crack \(None, Open\); camera at (.*) looking").Groups[1].Value;
            Assert.NotEqual(listed, stepped);
            Assert.Equal(listed, chosen);
            Assert.Contains("[page] Docs: the pin of Crack is highlighted", output);
        }
    }
}
