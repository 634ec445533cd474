using System;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.Network.Adapter;
using WelmeTor.UnityApp.UI;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// The user prefab of the viewer scene, which is an engine asset and not written: a plain placeholder made of the
    /// components that the app's scripts look up (User with its network view, the desktop user, its camera with the
    /// desktop camera controller, the pointer, the tool manager and one object per user tool, the XR rig and the third
    /// person avatar, which stay off on the desktop), and the scene's services that the user's scripts reach by their
    /// instances.
    /// </summary>
    public static class ViewerUserRig
    {
        public static GameObject Build()
        {
            var user = new GameObject("User (prefab)");
            user.SetActive(false);
            user.AddComponent<NetworkIdentity>();
            user.AddComponent<VRCMirrorNetViewAdapter>();
            var userScript = user.AddComponent<User>();
            // the prefab's serialized strings are empty, never null, as the engine keeps them
            foreach (var field in new[] { "_deviceName", "_userId", "_followId", "_userName" }) Set(userScript, field, "");

            // the desktop side wakes when User.Start turns it on, once the user has its authority
            var desktop = Child(user, "Desktop User");
            desktop.SetActive(false);
            var ui = Child(desktop, "Desktop UI", typeof(CanvasGroup));
            ui.SetActive(false);
            var desktopUser = desktop.AddComponent<DesktopUser>();
            Set(desktopUser, "_uiForDesktopUser", ui.AddComponent<UserUIRoot>());
            // the document editor page (comments, screenshots), hidden until a tool opens it
            var editor = Child(ui, "Document Editor", typeof(CanvasGroup)).AddComponent<UIHubDocumentEditor>();
            editor._canvasGroup = editor.GetComponent<CanvasGroup>();
            editor.startRecordingLayer = Child(editor.gameObject, "Start Recording");
            editor.startRecordingLayerDescription = Child(editor.gameObject, "Start Recording Description");
            editor.AnnotateTarget = Child(editor.gameObject, "Annotate Target", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
            userScript.DesktopUserInstance = desktopUser;
            var pointer = desktop.AddComponent<PointerManager>();
            Set(pointer, "_effectiveLayer", (LayerMask)~0);
            var tools = Child(desktop, "KB Tools");
            userScript.KBToolManager = tools.AddComponent<UserToolManager>();
            AddTool<Inspector>(tools, UserToolType.Inspector);
            AddTool<Teleport>(tools, UserToolType.Teleport);
            AddTool<AxisMeasurement>(tools, UserToolType.AxisMeasurement).Also(t => Set(t, "_rulerPreview", NewRuler(t.gameObject)))
                .Also(t => Set(t, "_axisRulerMask", (LayerMask)LayerMask.GetMask("Inspection")));
            AddTool<TwoPointMeasurement>(tools, UserToolType.TwoPointsMeasurement).Also(t => Set(t, "_rulerPreview", NewRuler(t.gameObject)));
            AddTool<SectionCut>(tools, UserToolType.SectionCut);
            AddTool<CommentManager>(tools, UserToolType.Comment);
            AddTool<FreeHandAnnotation>(tools, UserToolType.FreeHandAnnotation);
            AddTool<CreateAndPlace>(tools, UserToolType.CreateAndPlace);
            AddTool<SunPlacement>(tools, UserToolType.SunPlacement).Also(t => Set(t, "SunPlacementBeam", new Material(Shader.Find("Unlit/Color")) { name = "Sun placement beam" }));
            AddTool<Screenshot>(tools, UserToolType.ScreenShot).Also(t => Set(t, "_cameraOverlayFrame", Child(t.gameObject, "Camera Overlay Frame")));
            // the tools take the user's clicks before the camera's navigation does (the scene's script order)
            var camera = Child(desktop, "KB Camera");
            userScript.KBCam = camera.AddComponent<Camera>();
            camera.AddComponent<DesktopCameraController>().Cam = userScript.KBCam;
            // the network view's transform sync: where the user's desktop camera stands
            user.AddComponent<NetworkTransform>().target = camera.transform;

            userScript.XRCam = Child(user, "XR Camera").AddComponent<Camera>();
            var xr = Child(user, "XR Rig");
            xr.SetActive(false);
            userScript.XRRig = xr.AddComponent<XRUserRigController>();
            foreach (var part in new[] { "LeftHand", "RightHand", "HeadHolder", "Neck", "Eye", "Body", "NameTag", "ChatIndicator", "RigHolder" })
                typeof(XRUserRigController).GetField(part).SetValue(userScript.XRRig, Child(xr, part).transform);
            userScript.XRToolManager = Child(xr, "XR Tools").AddComponent<UserToolManager>();
            var avatar = Child(user, "Third Person Avatar");
            avatar.SetActive(false);
            var avatarScript = userScript.ThirdPersonAvatar = avatar.AddComponent<ThirdPersonAvatarController>();
            // the avatar's body is the user's third person model, which stays awake beside the (inactive) avatar
            avatarScript._body = Child(user, "ThirdPersonModel");
            Set(userScript, "thirdPersonModel", avatarScript._body);
            var model = Child(avatarScript._body, "Model", typeof(Animator));
            foreach (var part in new[] { "chest", "cornerL", "cornerR", "left", "right", "mixamorig:Hips", "LeftFoot", "RightFoot" }) Child(model, part);
            Child(avatarScript._body, "Neck");
            model.AddComponent<IKController>();
            Set(avatarScript, "_mesh", model.transform);
            avatarScript.orbitTarget = Child(avatar, "Orbit Target").transform;
            avatarScript._tag = Child(avatar, "Tag");
            avatarScript._chatIndicator = Child(avatar, "Chat Indicator");
            avatarScript._text = avatarScript._tag.AddComponent<TMPro.TextMeshPro>();
            return user;
        }

        /// <summary>The scene's services that the user and its tools reach through their instances.</summary>
        public static void BuildSceneServices()
        {
            new GameObject("VoiceChatWrapper", typeof(Dissonance.DissonanceComms), typeof(Dissonance.VoiceBroadcastTrigger)).AddComponent<VoiceChatWrapper>();
            // the hover's material, which the hover handler gives the objects that it highlights
            new GameObject("HoverHandlerManager").AddComponent<HoverHandlerManager>().HoverMaterial = new Material(Shader.Find("Unlit/Color")) { name = "Hover" };
            new GameObject("CursorSpriteManager").AddComponent<CursorSpriteManager>();
            new GameObject("Dialogue").AddComponent<DialogueController>();
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            // the global values (settings, the session's section box...) applied to the renderer
            new GameObject("ReactToGlobalValues").AddComponent<WelmeTor.Viewer.ReactToGlobalValues>();
            // the pointer's cursor prefab: its sprite image
            var cursor = new GameObject("NewPointerCursor");
            cursor.SetActive(false);
            cursor.AddComponent<PointerCursor>().CurrentMat = Child(cursor, "Image", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
            Resources.Register("NewPointerCursor", cursor);
        }

        /// <summary>The welcome room's place of the desktop camera, which the scene gives BIMManager: above the table.</summary>
        public static void SetWelcomeRoomCamera()
        {
            var setup = new GameObject("Desktop Camera Setup").transform;
            var table = (GameObject)typeof(BIMManager).GetField("Table", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(BIMManager.Instance);
            setup.position = table.transform.position + new Vector3(0, 2, -2);
            setup.LookAt(table.transform.position);
            Set(BIMManager.Instance, "_desireDesktopCamSetup", setup);
        }

        /// <summary>Puts the user's desktop camera in front of the model's colliders, looking at their middle from above.</summary>
        public static void FrameTheModel(User user)
        {
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.gameObject.layer == LayerMask.NameToLayer("Inspection")).ToList();
            if (colliders.Count == 0) return;
            var bounds = colliders[0].bounds;
            foreach (var c in colliders) bounds.Encapsulate(c.bounds);
            var position = bounds.center + new Vector3(0, 0.5f, -1).normalized * bounds.extents.magnitude * 2.5f;
            user.SetKBCameraPos(position, false);
            user.SetKBCameraRot(Quaternion.LookRotation(bounds.center - position), false);
        }

        private static T AddTool<T>(GameObject tools, UserToolType type) where T : UserTool
        {
            var tool = Child(tools, type.ToString());
            tool.SetActive(false);
            var script = tool.AddComponent<T>();
            Set(script, "_toolType", type);
            Set(script, "_effectiveLayer", (LayerMask)~0);
            return script;
        }

        private static Ruler NewRuler(GameObject tool)
        {
            var ruler = Child(tool, "Ruler Preview");
            var script = ruler.AddComponent<Ruler>();
            foreach (var part in new[] { "Line", "Unit", "StartPoint", "EndPoint", "TextAnchor", "Collider", "SelectedHighlight" })
                typeof(Ruler).GetField(part).SetValue(script, Child(ruler, part));
            script.Line.AddComponent<LineRenderer>().material = new Material(Shader.Find("Unlit/Color")) { name = "Ruler line" };
            script.Unit.AddComponent<TMPro.TextMeshPro>();
            return script;
        }

        internal static T Also<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }

        private static GameObject _prefabs;

        /// <summary>The holder of the prefab placeholders: inactive, as an asset is outside the scene, while each prefab
        /// is active, as the asset is, so that it wakes only in its instances.</summary>
        internal static Transform Prefabs
        {
            get
            {
                if (_prefabs == null)
                {
                    _prefabs = new GameObject("Prefabs");
                    _prefabs.SetActive(false);
                }
                return _prefabs.transform;
            }
        }

        internal static GameObject Prefab(string name, params Type[] components) => Child(Prefabs.gameObject, name + " (prefab)", components);

        internal static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            foreach (var component in components) child.AddComponent(component);
            return child;
        }

        // a field of the scene asset that its inspector would set (the other Viewer files share it)
        internal static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
