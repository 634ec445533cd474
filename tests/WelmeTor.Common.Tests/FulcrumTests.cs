using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WelmeTor.Common.Hub;
using WelmeTor.Common.Hub.Fulcrum;
using WelmeTor.Common.IMF;
using Xunit;

namespace WelmeTor.Common.Tests
{
    [Collection("server")]
    public class FulcrumTests
    {
        readonly ServerFixture _server;

        public FulcrumTests(ServerFixture server) { _server = server; }

        /// <summary>
        /// Base64url as JWT segments use it: standard base64 with the padding dropped and + and /
        /// replaced by - and _.
        /// </summary>
        static string Base64Url(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        // The identity provider's answer: the app is opened through its deep link with an id token and the state it sent.
        async Task<FulcrumHubClient> SignedIn()
        {
            var client = new FulcrumHubClient(_server.BaseURL, _server.NewFolder("fulcrum"));
            var provider = (await client.GetExternalAuthenticationProviders()).Single();
            var login = new Uri(client.GetLoginUrl(provider));
            // The state the client put in its login URL has to come back in the deep link below.
            var state = FulcrumHubClient.ParseQuery(login.Query)["state"];
            var idToken = Base64Url("{\"alg\":\"none\"}") + "." + Base64Url("{\"sub\":\"user-42\",\"email\":\"demo@example.test\"}") + ".sig";
            Assert.True(await client.ProcessFulcrumLogin(new Uri($"welmetor://oauth/fulcrumplus?id_token={idToken}&state={state}")));
            Assert.True(client.IsLoggedIn());
            return client;
        }

        [Fact]
        public async Task SignInAndOpenTheStashOfAModelLink()
        {
            var refused = new FulcrumHubClient(_server.BaseURL, _server.NewFolder("fulcrum"));
            var provider = (await refused.GetExternalAuthenticationProviders()).Single();
            // A provider name the server does not know makes external sign-in fail and leaves the
            // client logged out.
            provider.name = "Unknown";
            Assert.False(await refused.LoginViaExternalAuthenticate(provider, Base64Url("{}") + "." + Base64Url("{\"sub\":\"x\"}") + ".sig"));
            Assert.False(refused.IsLoggedIn());

            var client = await SignedIn();
            var user = await client.GetUser();
            Assert.Equal(ServerFixture.User, user.Results.GetOAuth(Backend.Fulcrum).AppUserEmail);
            Assert.Equal("harbour", (await client.GetOrganizations()).Results.Single().AccountName);
            Assert.Equal("Harbour", (await client.GetProject("harbour", "12")).Results.Name);

            // The stash token, unit and tenant are the hub server's own values; any other
            // combination yields null, as the next assert shows.
            var link = new Uri($"welmetor://oauth/fulcrumplus?stash={HubServer.HubServer.FulcrumStashToken}&organizationUnitId={HubServer.HubServer.FulcrumOrganizationUnitId}&TenantId={HubServer.HubServer.FulcrumTenantId}");
            var stash = await client.ProcessFulcrumModel(link);
            Assert.Equal("file-ref-1", stash.files.Single().fileRefId);
            Assert.Null(await client.ProcessFulcrumModel(new Uri("welmetor://oauth/fulcrumplus?stash=other&organizationUnitId=5&TenantId=3")));

            // A stale access token is refreshed through the Fulcrum refresh route
            client.SetTokens("stale", client.RefreshToken);
            Assert.True((await client.Refresh()).Results);
            // The refresh replaced the stale token.
            Assert.NotEqual("stale", client.Token);
        }

        [Fact]
        public async Task TopicsWithViewpointsAndComments()
        {
            var client = await SignedIn();
            client.SupplementaryData_OrganizationUnitID = HubServer.HubServer.FulcrumOrganizationUnitId;
            client.SupplementaryData_CorrespondenceID = "100";
            client.SupplementaryData_ParentID = "100";
            client.SupplementaryData_RootParentID = "100";
            // The item id is the file reference the stash in the sign-in test returns.
            client.SupplementaryData_ItemID = "file-ref-1";
            client.SupplementaryData_FileRefHistoryID = 11;

            Assert.Equal(new[] { "Clash", "Design" }, (await client.GetIssueTypes("harbour", "12")).Results.Select(t => t.ID));
            Assert.Contains((await client.GetIssueStatuses("harbour", "12")).Results, s => s.Name == "Closed");
            Assert.Contains((await client.GetProjectUsers("harbour", "12")).Results, u => u.Email == ServerFixture.User);

            var created = await client.CreateIssue("harbour", "12", new Issue { Title = "Pipe clash", Type = "Clash", Status = "Open", PinPosition = new[] { 1f, 2f, 3f } });
            Assert.Null(created.ErrorMessage);
            var id = created.Results.ID;
            // A type outside the project's list (Clash, Design) is refused, and no issue comes
            // back.
            Assert.Null((await client.CreateIssue("harbour", "12", new Issue { Title = "Bad", Type = "Unknown", Status = "Open" })).Results);

            await client.UploadIssueViewportScreenshot("harbour", "12", id, new byte[] { 1, 2, 3 });
            var camera = new PerspectiveCamera { Position = new[] { 1f, 2f, 3f }, Forward = new[] { 0f, 0f, 1f }, Up = new[] { 0f, 1f, 0f } };
            var viewport = await client.CreateIssueViewport("harbour", "12", id, new Viewport { Name = "Pipe", PerspectiveCamera = camera });
            Assert.Null(viewport.ErrorMessage);

            var issue = (await client.GetIssue("harbour", "12", id)).Results;
            Assert.Equal("Pipe clash", issue.Title);
            Assert.Equal(viewport.Results.ID, issue.Viewports.Single().ID);
            Assert.Equal(new[] { 1f, 2f, 3f }, issue.Viewports.Single().PerspectiveCamera.Position);
            Assert.Equal(new[] { 1f, 2f, 3f }, issue.PinPosition);
            // The viewpoint is also kept as a comment inside the raw Fulcrum element data, reached
            // through Extensions.
            Assert.Equal("WelmeTor Viewpoint", (string)issue.Extensions["raw"]["elementsEx"][0]["comments"][0]["message"]);
            using (var http = new System.Net.Http.HttpClient())
            {
                // The screenshot URL needs the same bearer token as the API calls.
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + client.Token);
                Assert.Equal(new byte[] { 1, 2, 3 }, await http.GetByteArrayAsync(issue.Viewports.Single().Screenshot));
            }

            issue.Status = "Closed";
            Assert.Null((await client.EditIssue("harbour", "12", issue)).ErrorMessage);
            Assert.Equal("Closed", (await client.GetIssue("harbour", "12", id)).Results.Status);
            // Closing keeps the issue; it is still listed.
            Assert.Equal(1, (await client.GetIssues("harbour", "12", 0, 10)).Results.Count);
        }

        [Fact]
        public void CoordinatesMapBetweenWelmeTorAndFulcrum()
        {
            var client = new FulcrumHubClient(_server.BaseURL, _server.NewFolder("fulcrum"));
            // The supplementary data is cleared in finally, even when an assert fails.
            try
            {
                // Model to Fulcrum: translate by (10, 20, 30); the inverse back
                client.SupplementaryData_TransformMatrix = "[[1,0,0,10],[0,1,0,20],[0,0,1,30],[0,0,0,1]]";
                client.SupplementaryData_InverseMatrix = "[[1,0,0,-10],[0,1,0,-20],[0,0,1,-30],[0,0,0,1]]";
                client.SupplementaryData_Measurement = "2";

                // With measurement 2 and the (-10, -20, -30) offset: 1/2 - 10 = -9.5, 2/2 - 20 =
                // -19, 3/2 - 30 = -28.5.
                var fulcrum = new[] { 1f, 2f, 3f }.ToFulcrum(applyScaleAndOffset: true);
                Assert.Equal(new[] { -9.5f, -19f, -28.5f }, new[] { fulcrum.x, fulcrum.y, fulcrum.z });
                Assert.Equal(new[] { 1f, 2f, 3f }, fulcrum.ToWelmeTor(applyScaleAndOffset: true));

                var pin = new FulcrumIssuePoint { x = 1, y = 2, z = 3 };
                // Without scale and offset only the axes turn: (x, y, z) becomes (x, z, -y), and
                // passing true turns it back.
                var toFulcrum = pin.ProcessPinPosition(false);
                Assert.Equal(new[] { 1f, 3f, -2f }, new[] { toFulcrum.x, toFulcrum.y, toFulcrum.z });
                var back = toFulcrum.ProcessPinPosition(true);
                Assert.Equal(new[] { 1f, 2f, 3f }, new[] { back.x, back.y, back.z });

                var matrix = new Matrix4().Compose(new Vec3(4, 5, 6), Quaternion.Identity, Vec3.One);
                // Converting a matrix to Fulcrum and back must serialize to the same text.
                Assert.Equal(matrix.Serialize(), matrix.ToFulcrum().ToWelmeTorMatrix().Serialize());
                // An empty dictionary converts to the identity matrix.
                Assert.Equal(JsonConvert.SerializeObject(Matrix4.Identity), JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<string, float>().ToWelmeTorMatrix()));
            }
            finally { client.ClearSupplementaryData(); }
        }
    }
}
