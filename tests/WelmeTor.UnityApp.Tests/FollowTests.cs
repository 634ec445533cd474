using Xunit;

namespace WelmeTor.UnityApp.Tests
{
    // Following another user: the guest joins the host's presentation; its follow panel shows the host's name and its
    // camera mirrors the host's as the host moves (the chat message orders the two players).
    public partial class CollaborationTests
    {
        [Fact]
        public void AGuestFollowsThePresentingHostAndItsFollowPanelNamesTheHost()
        {
            var project = HubProject("None");
            using (var session = new SessionServer.SessionServer("127.0.0.1", 9524))
            {
                session.Start();
                var player = new[] { "--part=Viewer", "--factory", "--welmetor-folder-name=" + project, "--welmetor-multi-user", "--welmetor-server-address=127.0.0.1", "--frames=20000" };
                var host = Start("UnityPlayer.exe", Concat(player, "--welmetor-user-name=host", "--do=wait-users:2,present,wait-chat:1,move-user:1/2/2,wait-left:1"));
                System.Threading.Thread.Sleep(3000);
                var (exit, output) = Run("UnityPlayer.exe", Concat(player, "--welmetor-is-client", "--welmetor-user-name=guest", "--do=wait-users:2,follow:host,chat:following,wait-follow:1/2/2"));
                Assert.True(exit == 0, output);
                Assert.True(output.Contains("[follow] UIFollowPanel shown: 'host is Presenting'"), output);
                // the host moves once the guest follows (its chat message says so): the guest's camera goes along
                Assert.True(System.Text.RegularExpressions.Regex.IsMatch(output, @"\[do\] wait-follow:1/2/2\n(.*\n)*\[follow\] camera Fix following 'host' at \(1.0, 2.0, 2.0\)"), output);
                var (hostExit, hostOutput) = host.Result;
                Assert.True(hostExit == 0, hostOutput);
            }
        }
    }
}
