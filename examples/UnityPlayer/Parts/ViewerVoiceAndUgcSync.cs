using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using WelmeTor.UGC;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user's voice, issue and UGC sync actions (--do=...), through the app's own classes:
    ///   talk:on, talk:off        holds or releases the push-to-talk key (M) that the voice broadcast trigger listens to
    ///   mute, unmute             the microphone's mute, as the user list's mute button sets it (VoiceChatWrapper)
    ///   wait-voice:NAME:on|off   waits until VoiceChatWrapper shows NAME speaking (on) or silent (off)
    ///   voice                    prints each user's voice state as VoiceChatWrapper keeps it for the UI
    ///   (each change of a user's voice state that the UI would show is printed as it happens)
    ///   photo-issue:TITLE        a photo of the desktop camera as the screenshot tool takes it (ScreenshotTaker.TakePhoto,
    ///                            uploaded to the session without a hub), then IssueGenerator.GenerateCommentUGC with the
    ///                            document editor's title: a UGC issue in the session, or with a hub an issue sent to it
    ///   wait-ugc:N               waits until exactly N UGCs are shown here (those of the other user included), then lists them
    ///   look:X/Y/Z:X/Y/Z         the local user enters the model and puts its desktop camera at the first point, looking
    ///                            at the second
    ///   hub-to-ugc               the hub's issues into UGC issues (UGCExtensions.ConvertHubIssueToIssue) and back
    ///   ugc-to-hub:N             the N-th UGC issue of hub-to-ugc (from 1) back into a hub issue, created on the hub and read back
    /// </summary>
    public partial class ViewerPart
    {
        private readonly Dictionary<string, bool> _voiceShown = new Dictionary<string, bool>();
        private readonly List<Issue> _hubUgcIssues = new List<Issue>();

        private async Task<bool> DoVoiceOrSync(string[] action)
        {
            var voice = VoiceChatWrapper.Instance;
            if (!_voiceShown.ContainsKey("") && voice != null)
            {
                // what the user list and chat indicators read each frame: VoiceChatWrapper's speaking state of each user
                _voiceShown[""] = true;
                Observable.EveryUpdate().Subscribe(_ =>
                {
                    foreach (var user in voice.UserSpeakStatus.ToList())
                        if (!_voiceShown.TryGetValue(user.Key, out var shown) || shown != user.Value)
                        {
                            _voiceShown[user.Key] = user.Value;
                            Console.WriteLine("[voice] {0} {1}", user.Key, user.Value ? "speaks" : "is silent");
                        }
                });
            }
            switch (action[0])
            {
                case "talk":
                    var frame = Time.frameCount;
                    Input.HoldKey(KeyCode.M, action[1] == "on" ? int.MaxValue / 2 : 0);
                    // the broadcast trigger and the comms component see the key in the next frames
                    while (Time.frameCount < frame + 3) await Task.Delay(10);
                    Console.WriteLine("[voice] push to talk {0}", action[1] == "on" ? "held" : "released");
                    break;
                case "mute":
                case "unmute":
                    voice.IsMuted = action[0] == "mute";
                    voice.IsDeafened = false;
                    Console.WriteLine("[voice] microphone {0}", voice.IsMuted ? "muted" : "on");
                    break;
                case "wait-voice":
                    while (!voice.UserSpeakStatus.TryGetValue(action[1], out var speaking) || speaking != (action[2] == "on")) await Task.Delay(10);
                    Console.WriteLine("[voice] {0}", VoiceStates());
                    break;
                case "voice":
                    Console.WriteLine("[voice] {0}{1}", VoiceStates(), voice.IsMuted ? " (muted here)" : "");
                    break;
                case "photo-issue":
                    await PhotoIssue(action[1]);
                    break;
                case "wait-ugc":
                    var db = (IDictionary<string, BaseProperties>)typeof(UGCManager).GetField("_db", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UGCManager.Instance);
                    while (db.Values.Count(v => !v.disabled) != int.Parse(action[1])) await Task.Delay(10);
                    await DoUgc(new[] { "ugc" });
                    break;
                case "look":
                    var user = await LocalUser();
                    // the user enters the model from the welcome room, where the camera keeps within the room
                    user.ChangeViewState(false);
                    while (user.InWelcomeRoom) await Task.Delay(10);
                    var camera = user.KBCam.transform;
                    user.SetKBCameraPos(Point(action[1]), false);
                    user.SetKBCameraRot(Quaternion.LookRotation(Point(action[2]) - Point(action[1])), false);
                    Console.WriteLine("[viewer] camera at {0} looking {1}", camera.position.ToString("F3"), camera.forward.ToString("F3"));
                    break;
                case "hub-to-ugc":
                    await HubToUgc();
                    break;
                case "ugc-to-hub":
                    await UgcToHub(_hubUgcIssues[int.Parse(action[1]) - 1]);
                    break;
                default:
                    return false;
            }
            return true;
        }

        private static string VoiceStates() => string.Join(", ", VoiceChatWrapper.Instance.UserSpeakStatus.Select(u => u.Key + (u.Value ? " speaks" : " silent")));

        // As the screenshot tool does: the photo of the desktop camera, uploaded to the session by ScreenshotTaker, then
        // the issue made by IssueGenerator from the document editor's fields.
        private static async Task PhotoIssue(string title)
        {
            var camera = (await LocalUser()).KBCam;
            // the document editor's type picker shows its default once the issue types (the hub's) have loaded
            while (TagInputController.KBVersionHub == null || TagInputController.KBVersionHub.currentID == "") await Task.Delay(10);
            // the title as the document editor's title field gives it
            UIHubDocumentEditor.KBVersion.TitleText = title;
            var taker = ScreenshotTaker.Instance;
            var done = new TaskCompletionSource<string>();
            var db = (IDictionary<string, BaseProperties>)typeof(UGCManager).GetField("_db", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UGCManager.Instance);
            var before = db.Keys.ToList();
            var hubIssues = UGCManager.Instance.issueDictionary.Keys.ToList();
            taker.TakePhoto(camera.transform.position, camera.transform.rotation, (uri, texture) =>
            {
                IssueGenerator.Instance.GenerateCommentUGC(false, uri, camera.transform.position, camera.transform.rotation, taker, camera, texture);
                done.TrySetResult(uri);
            }, false, false, null, () => done.TrySetException(new Exception("the photo's upload failed")));
            var photo = await done.Task;
            if (HttpClientHub.Instance.BackEndID != HubStrings.NONE)
            {
                // with a hub the issue goes to the hub (its viewpoint, UGC payload and screenshot), then the app shows it
                // until IssueGenerator's sending is over (its Update shows it the next frame)
                var frame = Time.frameCount;
                while (Time.frameCount < frame + 2 || IssueGenerator.Instance.RXStillSending.Value) await Task.Delay(10);
                foreach (var id in UGCManager.Instance.issueDictionary.Keys.Where(i => !hubIssues.Contains(i)).ToList())
                {
                    var read = await HubGlobal.AppHubClient.GetIssue(HubGlobal.OrganizationID, HubGlobal.ProjectID, id);
                    Check(read.ErrorMessage, "read issue");
                    var viewport = read.Results.Viewports.Last();
                    // the screenshot as the app's hub client fetches it, with its token
                    var image = await HubGlobal.AppHubClient.Get(viewport.Screenshot);
                    Check(image.IsSuccessStatusCode ? null : image.StatusCode.ToString(), "screenshot");
                    Console.WriteLine("[issue] IssueGenerator sent hub issue #{0} {1} '{2}' {3}, viewpoint at [{4}] looking [{5}], screenshot {6} ({7} bytes); shown with {8} pins", read.Results.Index, id, read.Results.Title,
                        read.Results.Status, string.Join(",", viewport.PerspectiveCamera.Position), string.Join(",", viewport.PerspectiveCamera.Forward), viewport.Screenshot,
                        (await image.Content.ReadAsByteArrayAsync()).Length, UGCManager.Instance.IssueGODictionary[id].Count);
                }
                return;
            }
            Console.WriteLine("[issue] photo uploaded: {0} ({1} bytes)", photo, (await new System.Net.WebClient().DownloadDataTaskAsync(photo)).Length);
            foreach (var made in db.Values.Where(v => !before.Contains(v._id)).ToList())
            {
                var objects = UGCManager.Instance.TryGetUserGenerateContent(made._id, out var content) && content != null ? content.GetObjects().Length : 0;
                Console.WriteLine("[issue] IssueGenerator made {0} {1} by {2}, {3} objects: {4}", made.type, Remember(made._id), made.uid, objects, made.parameters);
            }
        }

        // The hub's issues, each made a UGC issue as the app converts them, then that UGC issue made a hub issue again.
        private async Task HubToUgc()
        {
            var issues = await HubGlobal.AppHubClient.GetIssues(HubGlobal.OrganizationID, HubGlobal.ProjectID, offset: 0, limit: 30);
            Check(issues.ErrorMessage, "issues");
            foreach (var read in issues.Results.Results)
            {
                var hubIssue = HttpClient.ConvertJSON<HubIssue>(HubGlobal.SerializeJSON(read));
                var issue = hubIssue.ConvertHubIssueToIssue();
                _hubUgcIssues.Add(issue);
                Console.WriteLine("[ugc] hub issue {0} -> UGC issue #{1} '{2}' {3} by {4}, camera at ({5}, {6}, {7}) rotation ({8:F3}, {9:F3}, {10:F3}, {11:F3})",
                    hubIssue.ID, issue.Index, issue.Title, issue.Status, issue.CreationAuthor, issue.sx, issue.sy, issue.sz,
                    issue.props["CameraRotX"], issue.props["CameraRotY"], issue.props["CameraRotZ"], issue.props["CameraRotW"]);
                var back = issue.ConvertIssueToHubIssue();
                Console.WriteLine("[ugc] UGC issue #{0} -> hub issue '{1}' {2}, viewpoint at {3} looking {4}, screenshot {5}", issue.Index, back.Title, back.Status,
                    back.Viewports[0].PerspectiveCamera.CamPosition.ToString("F3"), back.Viewports[0].PerspectiveCamera.CamForward.ToString("F3"), back.Viewports[0].Screenshot);
            }
        }

        // A UGC issue into the hub: the payload that UGCExtensions makes of it, created on the hub and read back.
        private static async Task UgcToHub(Issue issue)
        {
            issue.Title += " (copy)";
            var payload = HubGlobal.ConvertJSON<WelmeTor.Common.Hub.Issue>(HubGlobal.SerializeJSON(issue.ConvertIssueToHubIssue()));
            payload.ID = null;
            var created = await HubGlobal.CreateIssue(payload);
            Check(created.ErrorMessage, "create issue");
            var read = await HubGlobal.AppHubClient.GetIssue(HubGlobal.OrganizationID, HubGlobal.ProjectID, created.Results.ID);
            Check(read.ErrorMessage, "read issue");
            Console.WriteLine("[hub] UGC issue '{0}' created as hub issue #{1} {2} '{3}' ({4}), pin at [{5}]", issue.Title, read.Results.Index, read.Results.ID, read.Results.Title,
                read.Results.Status, string.Join(",", read.Results.PinPosition));
        }
    }
}
