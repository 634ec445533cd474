using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using WelmeTor.UnityApp;
using HubIssue = WelmeTor.Common.Hub.Issue;
using Viewport = WelmeTor.Common.Hub.Viewport;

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
                case "create-issue":
                    await CreateIssue(hub, action.Length > 1 ? action[1] : "Issue");
                    break;
                default:
                    throw new ArgumentException("unknown action " + action[0]);
            }
        }

        private static void Check(string error, string what)
        {
            if (!string.IsNullOrEmpty(error)) throw new Exception(what + ": " + error);
        }

        private static async Task CreateIssue(WelmeTor.Common.Hub.HubClient hub, string title)
        {
            // the viewpoint: where the desktop camera stands and looks
            var camera = Camera.main.transform;
            var viewport = new Viewport
            {
                Name = title,
                PerspectiveCamera = new WelmeTor.Common.Hub.PerspectiveCamera
                {
                    Position = new[] { camera.position.x, camera.position.y, camera.position.z },
                    Forward = new[] { camera.forward.x, camera.forward.y, camera.forward.z },
                    Up = new[] { camera.up.x, camera.up.y, camera.up.z },
                    FieldOfView = Camera.main.fieldOfView
                }
            };
            var created = await HubGlobal.CreateIssue(new HubIssue { Title = title, Status = "open", Type = "design", CreationDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, CreationAuthor = HubGlobal.UserEmail });
            Check(created.ErrorMessage, "create issue");
            var id = created.Results.ID;
            var createdViewport = await hub.CreateIssueViewport(HubGlobal.OrganizationID, HubGlobal.ProjectID, id, viewport);
            Check(createdViewport.ErrorMessage, "create viewport");

            // the screenshot, as the app takes it: ScreenshotTaker renders its camera into a texture
            var taker = ScreenshotTaker.Instance ?? new GameObject("ScreenshotTaker").AddComponent<ScreenshotTaker>();
            taker.Width = 320;
            taker.Height = 180;
            taker.RenderringCamera = taker.RenderringCamera ?? Camera.main;
            var bytes = taker.TakeNewScreenShot(false).EncodeToJPG();
            var url = await HubGlobal.UploadScreenshotAndGetURL(id, bytes);
            createdViewport.Results.Screenshot = url;
            Check((await hub.EditIssueViewport(HubGlobal.OrganizationID, HubGlobal.ProjectID, id, createdViewport.Results)).ErrorMessage, "screenshot of the viewport");
            Console.WriteLine("[hub] created issue #{0} {1} '{2}', screenshot {3} bytes", created.Results.Index, id, title, bytes.Length);

            // read back from the hub
            var read = await hub.GetIssue(HubGlobal.OrganizationID, HubGlobal.ProjectID, id);
            Check(read.ErrorMessage, "read issue");
            var viewports = await hub.GetIssueViewports(HubGlobal.OrganizationID, HubGlobal.ProjectID, id);
            Check(viewports.ErrorMessage, "read viewports");
            var first = viewports.Results.Single();
            var imageBytes = await new System.Net.WebClient().DownloadDataTaskAsync(first.Screenshot);
            Console.WriteLine("[hub] read back issue {0} '{1}' ({2}): viewpoint at [{3}] looking [{4}], screenshot {5} ({6} bytes)",
                read.Results.ID, read.Results.Title, read.Results.Status, string.Join(",", first.PerspectiveCamera.Position), string.Join(",", first.PerspectiveCamera.Forward),
                first.Screenshot, imageBytes.Length);
        }
    }
}
