using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.Network;
using WelmeTor.Viewer;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user's actions in the viewer part (--tool=NAME --click=X,Y[;X,Y...]): the local desktop user as the
    /// user prefab holds it (User, its pointer, desktop camera and tool manager with the user tools), spawned by the
    /// viewer's own session; once it has started, the part switches the tool manager to the tool, clicks at the
    /// screen positions (the mouse over the model, the left button pressed and released) and prints what each click
    /// changed.
    /// </summary>
    public class ViewerActions
    {
        private readonly string _tool;
        private string _page, _choose;
        private readonly Queue<Vector2> _clicks = new Queue<Vector2>();
        private readonly Queue<string[]> _keys = new Queue<string[]>();
        private int _step, _wait;
        private float _pressedAt;
        private UserToolType _previousTool;
        private bool _keysHeld;
        private Vector3 _cameraAt;
        private Quaternion _cameraTurned;
        private User _user;

        private ViewerActions(string tool, IEnumerable<Vector2> clicks, string keys)
        {
            _tool = tool;
            foreach (var key in (keys ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                _keys.Enqueue(key.Split(':'));
            foreach (var click in clicks) _clicks.Enqueue(click);
        }

        /// <summary>The actions that the arguments ask for, or null.</summary>
        public static ViewerActions FromArguments(string[] args)
        {
            var tool = Program.Arg(args, "--tool");
            var clicks = Program.Arg(args, "--click");
            var keys = Program.Arg(args, "--keys");
            var page = Program.Arg(args, "--page");
            if (tool == null && clicks == null && keys == null && page == null && Program.Arg(args, "--drag") == null && !args.Contains("--cave")) return null;
            return new ViewerActions(tool, (clicks ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(c => c.Split(',')).Select(c => new Vector2(float.Parse(c[0], CultureInfo.InvariantCulture), float.Parse(c[1], CultureInfo.InvariantCulture))), keys)
                { _page = page, _choose = Program.Arg(args, "--choose") };
        }

        /// <summary>The user prefab with its tools, which the session spawns for each user, and the scene's services.</summary>
        public static void BuildUserRig(string[] args, NetworkManager networkManager)
        {
            // the app's layers, as its project settings name them
            LayerMask.SetProjectLayers("Inspection", "Doors", "UserGenerateContent", "WalkableUGC", "GridLineKB", "GridLineXR", "UserModel", "UserNameSelf", "UserNameOther");
            networkManager.UserPrefab = ViewerUserRig.Build();
            ViewerUserRig.BuildSceneServices();
            // the cave rig, the desktop avatar, the CaveManager (ViewerCave.cs)
            ViewerCave.Build(networkManager.UserPrefab, args);
            // --drag, --option, --text: the tools that take more than a click (ViewerMoreTools.cs)
            ViewerMoreTools.Prepare(args, networkManager.UserPrefab);
            // in a session: the tools' network previews (ViewerToolPreviews.cs)
            if (args.Contains("--welmetor-multi-user")) ViewerPart.AddToolPreviews(networkManager.UserPrefab);
            // the welcome room's camera place, which the user's view state reads once the session has begun
            NetworkManager.OnStartFirstTimeConnection += ViewerUserRig.SetWelcomeRoomCamera;
        }

        // --keys=KEY:FRAMES[;...]: the desktop camera's keys (W, A, S, D, Q, E, the arrows...) held one after the other;
        // the camera eases on after a key is let go, so where the cameras are is printed once it has come to rest
        private bool Keys()
        {
            var camera = _user.KBCam.transform;
            if (_keysHeld && !(camera.position.Equals(_cameraAt) && camera.rotation.Equals(_cameraTurned)))
            {
                _cameraAt = camera.position;
                _cameraTurned = camera.rotation;
                return false;
            }
            if (_keysHeld) Console.WriteLine("[actions] camera at {0} looking {1}, tool {2}", _user.KBCam.transform.position, _user.KBCam.transform.forward, _user.KBToolManager.CurrentTool);
            if (_keysHeld) ViewerCave.PrintMove(_user);
            _keysHeld = false;
            if (_keys.Count == 0) return true;
            var key = _keys.Dequeue();
            Input.HoldKey((KeyCode)Enum.Parse(typeof(KeyCode), key[0], true), int.Parse(key[1]));
            Console.WriteLine("[actions] key {0} held {1} frames, camera control {2}", key[0], key[1], DesktopCameraController.Instance.ControlType);
            _keysHeld = true;
            _wait = int.Parse(key[1]) + 30;
            return false;
        }

        /// <summary>Runs after each frame once the model has loaded; true when every action is done.</summary>
        public bool Update()
        {
            if (_wait-- > 0) return false;
            switch (_step)
            {
                case 0:
                    // the scene's settings that the desktop camera reads: its view distance and field of view
                    ReactiveStruct.SetGlobalValue("KBUI", "ViewDistance", 1000f);
                    ReactiveStruct.SetGlobalValue("Settings", "FieldOfView", 60f);
                    ReactiveStruct.SetGlobalValue("KBUI", "UserHeight", 1.7f);
                    _step++;
                    return false;
                case 1:
                    _user = User.LocalInstance;
                    if (_user == null || !User.LocalUserStarted) return false;
                    // the user enters the model from the welcome room
                    _user.ChangeViewState(false);
                    _step++;
                    _wait = 2;
                    return false;
                case 2:
                    if (_user.InWelcomeRoom) return false;
                    ViewerUserRig.FrameTheModel(_user);
                    _step++;
                    _wait = 2;
                    return false;
                case 3:
                    Console.WriteLine("[actions] local user in the model: {0}, camera at {1} looking {2}", !_user.InWelcomeRoom, _user.KBCam.transform.position, _user.KBCam.transform.forward);
                    ViewerCave.PrintStart(_user);
                    _previousTool = _user.KBToolManager.CurrentTool;
                    // the tool's shortcut key (DesktopUser's F1 to F10), which refuses the tools that the edition hides
                    if (_tool != null)
                        Input.HoldKey(((Dictionary<KeyCode, UserToolType>)typeof(DesktopUser).GetField("FkeyMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_user.DesktopUserInstance))
                            .First(k => k.Value == (UserToolType)Enum.Parse(typeof(UserToolType), _tool, true)).Key, 1);
                    _step++;
                    _wait = 3;
                    return false;
                case 4:
                    if (_tool != null)
                        Console.WriteLine("[actions] tool {0} -> {1} (active: {2}){3}", _previousTool, _user.KBToolManager.CurrentTool,
                            string.Join(", ", _user.KBToolManager.GetComponentsInChildren<UserTool>().Select(t => t.GetToolType())),
                            string.Equals(_user.KBToolManager.CurrentTool.ToString(), _tool, StringComparison.OrdinalIgnoreCase) ? "" : ", " + _tool + " refused: " + DialogueController.KBInstance?.DialogueText.Value.Replace('\n', ' '));
                    // --page=NAME: the user's UI page (ViewerUIPages.cs)
                    if (_page != null) ViewerUIPages.Open(_user, _page);
                    _step++;
                    _wait = 2;
                    return false;
                case 5:
                    // the documents' page is chosen once the tool's clicks, post and keys are done
                    if (_page == "Docs" && _clicks.Count == 0 && ViewerMoreTools.Busy(_user, ref _wait)) return false;
                    var later = _page == "Docs" && (_clicks.Count > 0 || _keys.Count > 0 || _keysHeld);
                    if (later && _clicks.Count == 0) return Keys() && false;
                    if (_choose != null && !later)
                    {
                        ViewerUIPages.Choose(_choose);
                        _choose = null;
                        _pressedAt = Time.time;
                        _step = 7;
                        return false;
                    }
                    if (_clicks.Count == 0 && ViewerMoreTools.Busy(_user, ref _wait)) return false;
                    if (_clicks.Count == 0) return Keys();
                    var at = _clicks.Dequeue();
                    Input.mousePosition = new Vector3(at.x, at.y, 0);
                    _step++;
                    _wait = 2;
                    return false;
                case 6:
                    var pointer = _user.KBToolManager.Pointer;
                    var hit = pointer.GetRaycastHit(out var rayHit);
                    Console.WriteLine("[actions] click at {0}: {1}", Input.mousePosition,
                        hit ? string.Format("hits {0} at {1}", rayHit.collider.name, rayHit.point) : "hits nothing");
                    Input.PressMouseButton(0);
                    _pressedAt = Time.time;
                    _step++;
                    _wait = 4;
                    return false;
                default:
                    // the camera's moves are smoothed over a fraction of a second
                    if (Time.time < _pressedAt + 1f) return false;
                    ViewerToolReport.Print(_user);
                    _step = 5;
                    return false;
            }
        }
    }
}
