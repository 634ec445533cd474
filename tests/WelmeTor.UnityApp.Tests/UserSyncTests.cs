using System.Text.RegularExpressions;
using Xunit;

namespace WelmeTor.UnityApp.Tests
{
    // The networked users of a session: three players (a host and two clients) see each other's User move, with its
    // name, and a client sees another client's User leave.
    public partial class CollaborationTests
    {
        [Fact]
        public void EachPlayerSeesTheOtherUsersMoveWithTheirNamesAndAClientSeesAnotherLeave()
        {
            var project = HubProject("None");
            using (var session = new SessionServer.SessionServer("127.0.0.1", 9524))
            {
                session.Start();
                var player = new[] { "--part=Viewer", "--factory", "--welmetor-folder-name=" + project, "--welmetor-multi-user", "--welmetor-server-address=127.0.0.1", "--frames=20000" };
                var host = Start("UnityPlayer.exe", Concat(player, "--welmetor-user-name=host", "--do=wait-users:3,wait-moved:1/2/2,wait-left:2"));
                System.Threading.Thread.Sleep(3000);
                var guest = Start("UnityPlayer.exe", Concat(player, "--welmetor-is-client", "--welmetor-user-name=guest", "--do=wait-users:3,move-user:1/2/2,wait-left:2"));
                var (exit, output) = Run("UnityPlayer.exe", Concat(player, "--welmetor-is-client", "--welmetor-user-name=other", "--do=wait-users:3,wait-moved:1/2/2"));
                Assert.True(exit == 0, output);
                // the guest's move reaches the other client through the host
                Assert.True(output.Contains("[session] user 'guest' moved to (1.0, 2.0, 2.0)"), output);
                var (guestExit, guestOutput) = guest.Result;
                Assert.True(guestExit == 0, guestOutput);
                // the other client has left: the guest sees the host's user and its own (the dialogue's log may come between)
                Assert.True(Regex.IsMatch(guestOutput, @"\[do\] wait-left:2\n(.*\n)*\[session\] user 'host' at .*\n\[session\] user 'guest' \(local\) at .*\n(Update text.*\n)*Loaded at"), guestOutput);
                var (hostExit, hostOutput) = host.Result;
                Assert.True(hostExit == 0, hostOutput);
                // the host sees the guest by the name it was given, where it moved
                Assert.True(hostOutput.Contains("[session] user 'guest' moved to (1.0, 2.0, 2.0)"), hostOutput);
            }
        }

        private static string[] Concat(string[] first, params string[] rest) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(first, rest));
    }
}
