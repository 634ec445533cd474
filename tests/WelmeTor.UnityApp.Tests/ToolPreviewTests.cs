using Xunit;

namespace WelmeTor.UnityApp.Tests
{
    // The user tools' network previews: a client draws a free hand stroke, and the host sees it on the client's User
    // (FreeHandAnnotationPreview through the user's network view).
    public partial class CollaborationTests
    {
        [Fact]
        public void TheHostSeesTheFreeHandStrokeThatAClientDraws()
        {
            var project = HubProject("None");
            using (var session = new SessionServer.SessionServer("127.0.0.1", 9524))
            {
                session.Start();
                var player = new[] { "--part=Viewer", "--factory", "--welmetor-folder-name=" + project, "--welmetor-multi-user", "--welmetor-server-address=127.0.0.1", "--frames=20000" };
                var host = Start("UnityPlayer.exe", Concat(player, "--welmetor-user-name=host", "--do=wait-users:2,wait-preview:FreeHand,wait-left:1"));
                System.Threading.Thread.Sleep(3000);
                var (exit, output) = Run("UnityPlayer.exe", Concat(player, "--welmetor-is-client", "--welmetor-user-name=guest", "--do=wait-users:2",
                    "--tool=FreeHandAnnotation", "--drag=960,540;1000,560;1040,570"));
                Assert.True(exit == 0, output);
                Assert.Contains("[actions] drag released at (1040.0, 570.0, 0.0)", output);
                var (hostExit, hostOutput) = host.Result;
                Assert.True(hostExit == 0, hostOutput);
                Assert.True(hostOutput.Contains("[session] user 'guest' (FreeHandAnnotation) shows a free hand preview of 1 strokes: 4 points from"), hostOutput);
            }
        }
    }
}
