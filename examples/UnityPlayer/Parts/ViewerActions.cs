using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI;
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
    ///   create-issue:TITLE      an issue with a viewpoint of the desktop camera and its screenshot, as IssueGenerator
    ///                           sends it to the hub (photo-issue), then read back from the hub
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
        }

        /// <summary>
        /// The scene's session and UGC services, which the user's actions and tools reach by their instances:
        /// SessionManager, UGCManager with its prefabs (the ruler, comment and free hand annotation), the issue pin (a
        /// prefab the scripts load), ScreenshotTaker with its camera, IssueGenerator.
        /// </summary>
        private static void BuildUgcServices()
        {
            new GameObject("SessionManager").AddComponent<SessionManager>();
            var ugc = new GameObject("UGCManager");
            ugc.SetActive(false);
            var ugcManager = ugc.AddComponent<UGCManager>();
            ugcManager.RulerPrefab = RulerPlaceholder();
            ugcManager.CommentPrefab = Prefab("Comment");
            ugcManager.AnnotationFreehandPrefab = ViewerMoreTools.Annotator(Prefabs).gameObject;
            ugcManager.Hover = new Material(Shader.Find("Unlit/Color")) { name = "Hover" };
            ugcManager.Selected = new Material(Shader.Find("Unlit/Color")) { name = "Selected" };
            ugc.SetActive(true);
            var pin = Prefab("UIIssuePin");
            var graphic = Child(pin, "Pin Graphic", typeof(MeshFilter), typeof(MeshRenderer));
            graphic.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Pin" };
            Set(pin.AddComponent<WelmeTor.UnityApp.UI.Scenes.Viewer.UIIssuePin>(), "graphicTarget", graphic);
            Resources.Register("UIIssuePin", pin.GetComponent<WelmeTor.UnityApp.UI.Scenes.Viewer.UIIssuePin>());
            var screenshots = new GameObject("ScreenshotTaker");
            screenshots.SetActive(false);
            screenshots.AddComponent<ScreenshotTaker>().RenderringCamera = Child(screenshots, "Screenshot Camera", typeof(Camera)).GetComponent<Camera>();
            screenshots.SetActive(true);
            new GameObject("IssueGenerator").AddComponent<IssueGenerator>();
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
                    // the app's refresh of the hub: its issue types and statuses, then the first page of issues. As a
                    // user, once a refresh that is running has ended (ReloadHub returns at once during one), and with
                    // the reload's statuses shown (a late page of the old refresh can end the wait for the issues first)
                    while (UGCManager.Instance.isRefreshing) await Task.Delay(10);
                    var statuses = new TaskCompletionSource<bool>();
                    Action shown = () => statuses.TrySetResult(true);
                    StatusInputController.OnColorLoadedStatus += shown;
                    UGCManager.IssueHubLoaded = false;
                    UGCManager.Instance.ReloadHub();
                    await statuses.Task;
                    StatusInputController.OnColorLoadedStatus -= shown;
                    while (!UGCManager.IssueHubLoaded || UGCManager.Instance.isRefreshing) await Task.Delay(10);
                    Console.WriteLine("[ugc] hub issues loaded: {0} (statuses shown: {1})", UGCManager.Instance.issueDictionary.Count, string.Join(", ", HubColorManager.FILTER_LIST));
                    foreach (var pair in UGCManager.Instance.issueDictionary)
                        Console.WriteLine("[ugc]   {0} '{1}' {2}, {3} pins", pair.Key, pair.Value.Title, pair.Value.Status, UGCManager.Instance.IssueGODictionary.TryGetValue(pair.Key, out var gos) ? gos.Count : 0);
                    break;
                case "create-issue":
                    // the app's path (as photo-issue with a hub, ViewerVoiceAndUgcSync.cs)
                    await PhotoIssue(action.Length > 1 ? action[1] : "Issue");
                    break;
                default:
                    await DoSession(action);
                    break;
            }
        }

        /// <summary>
        /// The local user, once the session has spawned it, it has started and the app has applied the session's state to
        /// it (the user's own actions wait for it): the session's properties have come (a host sets them after its user
        /// has spawned; till then the session's presenter, "" for none, is null) and the user is in the welcome room or the
        /// model as the session says, its camera placed there.
        /// </summary>
        private static async Task<User> LocalUser()
        {
            var session = SessionManager.Instance;
            while (User.LocalInstance == null || !User.LocalUserStarted || session.GetSessionProperty<string>(SessionManager.KEY_PRESENTER_ID) == null
                || User.LocalInstance.InWelcomeRoom != session.GetSessionProperty<bool>(SessionManager.KEY_GROUP_IN_WELCOME_ROOM)) await Task.Delay(10);
            return User.LocalInstance;
        }

        private static void Check(string error, string what)
        {
            if (!string.IsNullOrEmpty(error)) throw new Exception(what + ": " + error);
        }
    }
}
