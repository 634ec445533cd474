using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using WelmeTor.Common.Hub;
using WelmeTor.Common.Hub.BIMTrack;
using WelmeTor.Common.Hub.WelmeTor;
using Xunit;

namespace WelmeTor.Common.Tests
{
    [Collection("server")]
    public class HubClientTests
    {
        const string Org = "acme", Project = "tower";
        readonly ServerFixture _server;

        public HubClientTests(ServerFixture server) { _server = server; }

        WelmeTorHubClient SignedIn()
        {
            var client = new WelmeTorHubClient(_server.BaseURL, _server.NewFolder("hub"));
            // Blocks on the async login because this helper is synchronous.
            var login = client.Login(ServerFixture.User, ServerFixture.Password).GetAwaiter().GetResult();
            Assert.Null(login.ErrorMessage);
            return client;
        }

        [Fact]
        public async System.Threading.Tasks.Task SignInRefreshAndLogout()
        {
            var client = new WelmeTorHubClient(_server.BaseURL, _server.NewFolder("hub"));
            // A wrong password gets 401 and leaves the client logged out.
            var refused = await client.Login(ServerFixture.User, "wrong");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.False(client.IsLoggedIn());

            var login = await client.Login(ServerFixture.User, ServerFixture.Password);
            Assert.Null(login.ErrorMessage);
            Assert.True(client.IsLoggedIn());
            Assert.NotNull(client.GetRefreshTokenID());

            // A stale access token: the request gets 401, the client refreshes and repeats it
            client.SetTokens("stale", client.RefreshToken);
            var user = await client.GetUser();
            Assert.Equal(ServerFixture.User, user.Results.FirstName);
            Assert.NotEqual("stale", client.Token);
            Assert.NotNull(user.Results.GetOAuth(Backend.WelmeTor));

            var refresh = await client.Refresh();
            Assert.True(refresh.Results);

            // The token exchange: a guid and secret left by a signed-in page are traded once for tokens
            var exchange = JObject.Parse(await (await client.Post("/tokenexchange", new JObject())).Content.ReadAsStringAsync());
            var exchanged = new WelmeTorHubClient(_server.BaseURL, _server.NewFolder("hub"));
            Assert.Null((await exchanged.GetTokenExchangeTokens((string)exchange["guid"], (string)exchange["secret"])).ErrorMessage);
            Assert.Equal(ServerFixture.User, (await exchanged.GetUser()).Results.FirstName);
            // A second exchange with the same pair is refused with 401, so each pair works once.
            Assert.Equal(HttpStatusCode.Unauthorized, (await exchanged.GetTokenExchangeTokens((string)exchange["guid"], (string)exchange["secret"])).StatusCode);

            // Kept so the real refresh token can be restored after the jti check.
            var refreshToken = client.RefreshToken;
            // A JWT payload in base64url without padding: {"jti":"t-1"}
            client.SetTokens(client.Token, "e30.eyJqdGkiOiJ0LTEifQ.sig");
            // GetRefreshTokenID reads the jti claim of the refresh token.
            Assert.Equal("t-1", client.GetRefreshTokenID());
            client.SetTokens(client.Token, refreshToken);
            await client.Logout();
            Assert.False(client.IsLoggedIn());
            // With no access token, Refresh relies only on the refresh token, which logout has
            // made invalid, hence 401.
            client.SetTokens("", refreshToken);
            var afterLogout = await client.Refresh();
            Assert.Equal(HttpStatusCode.Unauthorized, afterLogout.StatusCode);
            // GetUser cannot recover by refreshing either.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetUser()).StatusCode);
        }

        [Fact]
        public async System.Threading.Tasks.Task ProjectsOfAnOrganization()
        {
            var client = SignedIn();
            var organizations = await client.GetOrganizations();
            Assert.Equal(Org, organizations.Results.Single().AccountName);
            var projects = await client.GetProjects(Org);
            Assert.Equal(Project, projects.Results.Single().ID);
            var project = await client.GetProject(Org, Project);
            Assert.Equal("Tower", project.Results.Name);
            Assert.Contains((await client.GetProjectUsers(Org, Project)).Results, u => u.FirstName == ServerFixture.User);
            Assert.Contains("issues", (await client.GetProjectInfo(Org, Project)).Results);
            // A null path gives the project's root folder.
            var root = await client.GetFile(Org, Project, null);
            Assert.True(root.Results.IsDirectory);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetProject(Org, "nowhere")).StatusCode);
        }

        [Fact]
        public async System.Threading.Tasks.Task IssuesCommentsViewportsAndLinks()
        {
            var client = SignedIn();
            var types = await client.GetIssueTypeMap(Org, Project);
            var statuses = await client.GetIssueStatusMap(Org, Project);
            Assert.Contains("clash", types.Keys);
            Assert.Contains("open", statuses.Keys);
            // An unknown project gives empty maps rather than an error.
            Assert.Empty(await client.GetIssueTypeMap(Org, "nowhere"));
            Assert.Empty(await client.GetIssueStatusMap(Org, "nowhere"));

            // Counted first because the shared server may already hold issues from other tests.
            var before = (await client.GetIssues(Org, Project, 0, 100)).Results.Count;
            Issue created = null;
            for (var i = 0; i < 3; i++)
            {
                var resp = await client.CreateIssue(Org, Project, new Issue { Title = "Clash " + i, Type = "clash", Status = "open", PinPosition = new[] { 1f, 2f, 3f } });
                Assert.Null(resp.ErrorMessage);
                created = resp.Results;
            }
            // Offset before + 1 with page size 1 picks the second of the three new issues ("Clash
            // 1"), while Count still reports the total.
            var page = await client.GetIssues(Org, Project, before + 1, 1);
            Assert.Equal(before + 3, page.Results.Count);
            Assert.Equal("Clash 1", page.Results.Results.Single().Title);

            created.Status = "closed";
            // Editing returns the issue as stored.
            Assert.Equal("closed", (await client.EditIssue(Org, Project, created)).Results.Status);
            Assert.Equal("closed", (await client.GetIssue(Org, Project, created.ID)).Results.Status);

            var comment = await client.CreateIssueComment(Org, Project, created.ID, new IssueComment { Comment = "Moved the duct" });
            Assert.Equal(created.ID, comment.Results.IssueID);
            Assert.Equal("Moved the duct", (await client.GetIssueComments(Org, Project, created.ID)).Results.Single().Comment);

            var ugc = JObject.FromObject(new IssueUGC { HighlightedElements = new List<IssueUGC.UGCElement> { new IssueUGC.UGCElement { ID = "7", Color = "#FF0000" } } });
            Assert.Null((await client.CreateIssueUGC(Org, Project, created.ID, ugc)).ErrorMessage);
            Assert.Equal("7", (await client.GetIssue(Org, Project, created.ID)).Results.UGC.HighlightedElements.Single().ID);

            var shot = await client.UploadIssueViewportScreenshot(Org, Project, created.ID, new byte[] { 1, 2, 3 });
            var viewport = (await client.CreateIssueViewport(Org, Project, created.ID, new Viewport { Name = "Above", Screenshot = shot.Results.URL })).Results;
            viewport.Name = "Below";
            await client.EditIssueViewport(Org, Project, created.ID, viewport);
            Assert.Equal("Below", (await client.GetIssueViewport(Org, Project, created.ID, viewport.ID)).Results.Name);
            Assert.True((await client.UpdateIssueViewportScreenshot(Org, Project, created.ID, viewport)).Results);
            // The uploaded screenshot is still served after the viewport's screenshot update.
            Assert.Equal(new byte[] { 1, 2, 3 }, await new System.Net.Http.HttpClient().GetByteArrayAsync(shot.Results.URL));
            Assert.True(await client.DeleteIssueViewport(Org, Project, created.ID, viewport.ID));
            Assert.Empty((await client.GetIssueViewports(Org, Project, created.ID)).Results);

            var projectViewport = (await client.CreateProjectViewport(Org, Project, new Viewport { Name = "Entrance" })).Results;
            Assert.Contains((await client.GetProjectViewports(Org, Project)).Results, v => v.ID == projectViewport.ID);
            Assert.Null((await client.UploadProjectViewportScreenshot(Org, Project, new byte[] { 9 })).ErrorMessage);
            Assert.True(await client.DeleteProjectViewport(Org, Project, projectViewport.ID));

            Assert.True((await client.DeleteIssue(Org, Project, created.ID)).Results);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetIssue(Org, Project, created.ID)).StatusCode);

            // The shortened link stores only the text, so it can point at an issue already
            // deleted.
            var link = await client.CreateShortenedURL("welmetor://open?issue=" + created.ID);
            Assert.Equal("welmetor://open?issue=" + created.ID, (await client.GetShortenedURL(link.Results.ID)).Results.URL);
        }

        [Fact]
        public async System.Threading.Tasks.Task BimTrackIssuesKeepToTheirFolder()
        {
            var client = new BIMTrackHubClient(_server.BaseURL, _server.NewFolder("bimtrack"));
            await client.Login(ServerFixture.User, ServerFixture.Password);
            // The folder id scopes the issues: one created under folder-1 is not listed under
            // folder-2.
            client.SupplementaryData_FolderID = "folder-1";
            client.SupplementaryData_ModelType = "IFC";
            var created = await client.CreateIssue(Org, Project, new Issue { Title = "Door swing" });
            Assert.Null(created.ErrorMessage);
            Assert.Contains((await client.GetIssues(Org, Project, 0, 10)).Results.Results, i => i.ID == created.Results.ID);

            client.SupplementaryData_FolderID = "folder-2";
            Assert.DoesNotContain((await client.GetIssues(Org, Project, 0, 10)).Results.Results, i => i.ID == created.Results.ID);
            // The copy of the supplementary data holds the folder under the key "folderID".
            Assert.Equal("folder-2", client.GetCopyOfSupplementaryData()["folderID"]);
        }
    }
}
