using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using WelmeTor.UnityApp;
using HubIssue = WelmeTor.Common.Hub.Issue;
using Viewport = WelmeTor.Common.Hub.Viewport;
using static UnityPlayer.Parts.ViewerUserRig;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user's actions in the viewer once the model has loaded (--do=ACTION[,ACTION...]), each run in turn through
    /// the app's own classes, printing what it changed. Hub actions go through HubGlobal and the hub client it picks
    /// for the project's backend (backend.dat in the project folder; WELMETOR_SERVER_URL points the clients at the
    /// hub stand-in server):
    ///   sign-in:USER:PASSWORD   the hub's sign-in (a wrong password is refused)
    ///   projects                the hub's organizations and the projects of the project's organization
    ///   issues                  the issues of the project (the app's hub client, e.g. BIM360's status filter)
    ///   create-issue:TITLE      an issue with a viewpoint of the desktop camera and its screenshot (ScreenshotTaker),
    ///                           then read back from the hub
    /// </summary>
    public partial class ViewerPart
    {
        private readonly Queue<string> _actions = new Queue<string>();
        private Task _action;
        private int _failedActions;

        private void StartActions(string[] args)
        {
            foreach (var action in (Program.Arg(args, "--do") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                _actions.Enqueue(action);
            if (_actions.Count == 0) return;

            // the session's UGC manager, as the viewer scene holds it, with placeholders for its prefabs
            var ugc = new GameObject("UGCManager");
            ugc.SetActive(false);
            var ugcManager = ugc.AddComponent<UGCManager>();
            ugcManager.RulerPrefab = RulerPlaceholder();
            ugcManager.CommentPrefab = Placeholder("Comment");
            ugcManager.AnnotationFreehandPrefab = Placeholder("AnnotationFreehand");
            ugcManager.Hover = new Material(Shader.Find("Unlit/Color")) { name = "Hover" };
            ugcManager.Selected = new Material(Shader.Find("Unlit/Color")) { name = "Selected" };
            ugc.SetActive(true);
            // the issue pin (a prefab the scripts load): a pin with its graphic
            var pin = Placeholder("UIIssuePin");
            var graphic = new GameObject("Pin Graphic", typeof(MeshFilter), typeof(MeshRenderer));
            graphic.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Pin" };
            graphic.transform.SetParent(pin.transform, false);
            Set(pin.AddComponent<WelmeTor.UnityApp.UI.Scenes.Viewer.UIIssuePin>(), "graphicTarget", graphic);
            Resources.Register("UIIssuePin", pin.GetComponent<WelmeTor.UnityApp.UI.Scenes.Viewer.UIIssuePin>());
            StartSession();
        }

        private static GameObject Placeholder(string name)
        {
            var go = new GameObject(name + " (prefab)");
            go.SetActive(false);
            return go;
        }

        /// <summary>Starts the next action when the last one is done; true when all are done.</summary>
        private bool RunActions()
        {
            if (_action != null)
            {
                if (!_action.IsCompleted) return false;
                if (_action.IsFaulted)
                {
                    _failedActions++;
                    Console.WriteLine("[do] failed: {0}", _action.Exception.GetBaseException().Message);
                }
                _action = null;
            }
            if (_actions.Count == 0) return true;
            var action = _actions.Dequeue();
            Console.WriteLine("[do] {0}", action);
            _action = Do(action.Split(':'));
            return false;
        }

        private async Task Do(string[] action)
        {
            var hub = HubGlobal.AppHubClient;
            switch (action[0])
            {
                case "sign-in":
                    var login = await hub.Login(action[1], action[2]);
                    Console.WriteLine(string.IsNullOrEmpty(login.ErrorMessage)
                        ? string.Format("[hub] {0} signed in to {1} ({2})", action[1], HubGlobal.BackendID, hub.IsLoggedIn() ? "tokens kept" : "no tokens")
                        : string.Format("[hub] sign-in of {0} refused: {1} {2}", action[1], (int)login.StatusCode, login.ErrorMessage));
                    break;
                case "projects":
                    var organizations = await hub.GetOrganizations();
                    Check(organizations.ErrorMessage, "organizations");
                    Console.WriteLine("[hub] organizations: {0}", string.Join(", ", organizations.Results.Select(o => o.AccountName)));
                    var projects = await hub.GetProjects(HubGlobal.OrganizationID);
                    Check(projects.ErrorMessage, "projects");
                    Console.WriteLine("[hub] projects of {0}: {1}", HubGlobal.OrganizationID, string.Join(", ", projects.Results.Select(p => p.ID + " '" + p.Name + "'")));
                    break;
                case "issues":
                    var issues = await hub.GetIssues(HubGlobal.OrganizationID, HubGlobal.ProjectID, offset: 0, limit: 30);
                    Check(issues.ErrorMessage, "issues");
                    Console.WriteLine("[hub] {0} issues in {1}/{2}", issues.Results.Results.Count, HubGlobal.OrganizationID, HubGlobal.ProjectID);
                    foreach (var issue in issues.Results.Results)
                        Console.WriteLine("[hub]   #{0} {1} '{2}' {3}", issue.Index, issue.ID, issue.Title, issue.Status);
                    break;
                case "hub-load":
                    // the app's refresh of the hub: its issue types and statuses, then the first page of issues
                    UGCManager.IssueHubLoaded = false;
                    UGCManager.Instance.ReloadHub();
                    while (!UGCManager.IssueHubLoaded || UGCManager.Instance.isRefreshing) await Task.Delay(10);
                    Console.WriteLine("[ugc] hub issues loaded: {0} (statuses shown: {1})", UGCManager.Instance.issueDictionary.Count, string.Join(", ", HubColorManager.FILTER_LIST));
                    foreach (var pair in UGCManager.Instance.issueDictionary)
                        Console.WriteLine("[ugc]   {0} '{1}' {2}, {3} pins", pair.Key, pair.Value.Title, pair.Value.Status, UGCManager.Instance.IssueGODictionary.TryGetValue(pair.Key, out var gos) ? gos.Count : 0);
                    break;
                case "create-issue":
                    await CreateIssue(hub, action.Length > 1 ? action[1] : "Issue");
                    break;
                default:
                    await DoSession(action);
                    break;
            }
        }

        private static void Check(string error, string what)
        {
            if (!string.IsNullOrEmpty(error)) throw new Exception(what + ": " + error);
        }

        private static async Task CreateIssue(WelmeTor.Common.Hub.HubClient hub, string title)
        {
            // as IssueGenerator does: the issue where the desktop camera stands, its viewpoint from the camera's rotation,
            // the hub's payload made by UGCExtensions
            var camera = Camera.main;
            var issue = UGCExtensions.NewIssue(HubColorManager.STATUS_ID.FirstOrDefault(), title, HubGlobal.UserEmail, DateTime.UtcNow,
                HubColorManager.TYPE_ID.FirstOrDefault(), HubGlobal.UserEmail, DateTime.UtcNow.AddDays(7), "", "", null, null, null, null, camera.transform.position);
            issue.props["CameraRotX"] = camera.transform.rotation.x;
            issue.props["CameraRotY"] = camera.transform.rotation.y;
            issue.props["CameraRotZ"] = camera.transform.rotation.z;
            issue.props["CameraRotW"] = camera.transform.rotation.w;
            var payload = issue.ConvertIssueToHubIssue();
            var created = await HubGlobal.CreateIssue(HubGlobal.ConvertJSON<HubIssue>(HubGlobal.SerializeJSON(payload)));
            Check(created.ErrorMessage, "create issue");
            var id = created.Results.ID;

            // the screenshot, as the app takes it: ScreenshotTaker renders its camera into a texture
            var taker = ScreenshotTaker.Instance ?? new GameObject("ScreenshotTaker").AddComponent<ScreenshotTaker>();
            taker.Width = 320;
            taker.Height = 180;
            taker.RenderringCamera = taker.RenderringCamera ?? new GameObject("Screenshot Camera").AddComponent<Camera>();
            var bytes = taker.TakeNewScreenShot(false).EncodeToJPG();
            var viewPoint = payload.Viewports[0];
            viewPoint.Screenshot = await HubGlobal.UploadScreenshotAndGetURL(id, bytes);
            viewPoint.IssueID = id;
            var viewport = await hub.CreateIssueViewport(HubGlobal.OrganizationID, HubGlobal.ProjectID, id, HubGlobal.ConvertJSON<Viewport>(HubGlobal.SerializeJSON(viewPoint)));
            Check(viewport.ErrorMessage, "create viewport");
            Console.WriteLine("[hub] created issue #{0} {1} '{2}', screenshot {3} bytes", created.Results.Index, id, title, bytes.Length);

            // read back from the hub, then shown in the app (its pin) and sent to the session's other users
            var read = await hub.GetIssue(HubGlobal.OrganizationID, HubGlobal.ProjectID, id);
            Check(read.ErrorMessage, "read issue");
            var hubIssue = HttpClient.ConvertJSON<WelmeTor.UnityApp.HubIssue>(HubGlobal.SerializeJSON(read.Results));
            var first = read.Results.Viewports.Single();
            var imageBytes = await new System.Net.WebClient().DownloadDataTaskAsync(first.Screenshot);
            Console.WriteLine("[hub] read back issue {0} '{1}' ({2}): viewpoint at [{3}] looking [{4}], screenshot {5} ({6} bytes)",
                read.Results.ID, read.Results.Title, read.Results.Status, string.Join(",", first.PerspectiveCamera.Position), string.Join(",", first.PerspectiveCamera.Forward),
                first.Screenshot, imageBytes.Length);
            UGCManager.Instance.GenerateSingleIssue(hubIssue);
            HttpClientHub.Instance.SendIssue(id);
            Console.WriteLine("[ugc] issue {0} shown with {1} pins", id, UGCManager.Instance.IssueGODictionary[id].Count);
        }
    }
}
