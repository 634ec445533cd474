/*
 * Spawns floating tooltips beside the local user's XR controllers: one each for the joystick, the
 * trigger and the menu button on this controller, plus one on the left hand for the big-panel
 * button. Start removes the component unless it belongs to the local user on an XR device.
 * Otherwise it builds the shared reactive state: two toggles flipped by joystick buttons, and a
 * per-frame text stream that follows the current tool. SpawnToolTipFor then picks offsets by
 * matching substrings in the device name and passes each anchor, offset pair and text stream to
 * SpatialToolTip.SpawnToolTip.
 */
using System.Linq;
using UnityEngine;
using WelmeTor.Viewer;
using UniRx;
using System;

namespace WelmeTor.UnityApp
{
    public class XRControllerTooltipSpawner : MonoBehaviour
    {
        [SerializeField] UserToolManager editorToolManager = null;
        [SerializeField] string editorDevice = null;
        /// <summary>
        /// Starts true; JoystickButton0 flips it. Start passes it in the last slot of SpawnToolTip
        /// for the joystick and trigger tips, and its value also sets the menu tip's text.
        /// </summary>
        ReactiveProperty<bool> menuOn; // Turn tips on and off
        /// <summary>
        /// Starts true and JoystickButton2 flips it; it only chooses the text of the left-hand tip.
        /// </summary>
        ReactiveProperty<bool> bigMenuOn;
        /// <summary>
        /// Must be built in Start before SpawnToolTipFor runs, because the trigger tip subscribes
        /// to it there.
        /// </summary>
        IObservable<string> toolSpecificTipStream;
        /// <summary>
        /// Kept so that a later SpawnToolTipFor call destroys the previous tip objects before it
        /// creates new ones.
        /// </summary>
        SpatialToolTip joy, trigger, menu, menuLeft;

        // Depending on device type, these values will change
        [Header("Vive")]
        public Vector3 ViveJoy = new Vector3 (0, .005f, -.055f);
        /// <summary>
        /// Each Extend array holds two offsets that are passed with the anchor: a diagonal step,
        /// then a sideways step. For example, ViveJoyExtend[0] = up*.01 + right*.01 + back*.01 =
        /// (.01, .01, -.01).
        /// </summary>
        public Vector3[] ViveJoyExtend = new Vector3[] { Vector3.up * .01f + Vector3.right * .01f + Vector3.back * .01f, Vector3.right * .04f };
        public Vector3 ViveTrigger = new Vector3(0, -.030f, -.05f);
        public Vector3[] ViveTriggerExtend = new Vector3[] { Vector3.up * -.01f + Vector3.left * .01f, Vector3.left * .04f };
        public Vector3 ViveMenu = new Vector3(0, .005f, -.02f);
        public Vector3[] ViveMenuExtend = new Vector3[] {
            Vector3.up * .01f + Vector3.forward * .02f + Vector3.right * .02f,
            Vector3.right * .01f
        };
        /// <summary>
        /// Mirrors ViveMenuExtend on x, (-.02, .01, .02) against (.02, .01, .02). Only the default
        /// Vive path uses it; the other devices reuse their menu array for the big-panel tip.
        /// </summary>
        public Vector3[] ViveBigMenuExtend = new Vector3[] {
            Vector3.up * .01f + Vector3.forward * .02f + Vector3.left * .02f,
            Vector3.left * .01f
        };

        [Header("Oculus")]
        public Vector3 OculusJoy = new Vector3(.008f, -.005f, -.045f);
        public Vector3[] OculusJoyExtend = new Vector3[] { Vector3.up * .01f + Vector3.right * .01f + Vector3.forward * .02f, Vector3.right * .04f };
        public Vector3 OculusTrigger = new Vector3(0, -.040f, -.050f);
        public Vector3[] OculusTriggerExtend = new Vector3[] { Vector3.up * -.01f + Vector3.left * .01f, Vector3.left * .04f };
        public Vector3 OculusMenu = new Vector3(-.014f, -.013f, -.045f);
        /// <summary>
        /// Oculus and Cosmos give the big-panel tip its own position, while the MR path builds one
        /// by negating MRMenu.x.
        /// </summary>
        public Vector3 OculusBigMenu = new Vector3(.0065f, .01f, -.06f);
        public Vector3[] OculusMenuExtend = new Vector3[] {
            Vector3.down * .02f + Vector3.forward * .05f + Vector3.left * .01f,
            Vector3.left * .01f
        };

        [Header("MR")]
        public Vector3 MRJoy = new Vector3(.008f, -.005f, -.045f);
        public Vector3[] MRJoyExtend = new Vector3[] { Vector3.up * .01f + Vector3.right * .01f + Vector3.forward * .02f, Vector3.right * .04f };
        public Vector3 MRTrigger = new Vector3(0, -.040f, -.050f);
        public Vector3[] MRTriggerExtend = new Vector3[] { Vector3.up * -.01f + Vector3.left * .01f, Vector3.left * .04f };
        public Vector3 MRMenu = new Vector3(-.014f, -.013f, -.045f);
        public Vector3[] MRMenuExtend = new Vector3[] {
            Vector3.down * .02f + Vector3.forward * .05f + Vector3.left * .01f,
            Vector3.left * .01f
        };

        [Header("Cosmos")]
        public Vector3 CosmosJoy = new Vector3(.008f, -.005f, -.045f);
        public Vector3[] CosmosJoyExtend = new Vector3[] { Vector3.up * .01f + Vector3.right * .01f + Vector3.forward * .02f, Vector3.right * .04f };
        public Vector3 CosmosTrigger = new Vector3(0, -.040f, -.050f);
        public Vector3[] CosmosTriggerExtend = new Vector3[] { Vector3.up * -.01f + Vector3.left * .01f, Vector3.left * .04f };
        public Vector3 CosmosMenu = new Vector3(-.015f, -.010f, -.04f);
        public Vector3 CosmosBigMenu = new Vector3(.016f, -.005f, -.05f);
        /// <summary>
        /// Unlike the Oculus and MR arrays, the first step has no vertical part: (-.01, 0, .05).
        /// </summary>
        public Vector3[] CosmosMenuExtend = new Vector3[] {
            Vector3.forward * .05f + Vector3.left * .01f,
            Vector3.left * .01f
        };

        void Start()
        {
            User u = GetComponentInParent<User>();
            // Uses Unity's overloaded bool test, so a destroyed User counts as missing.
            // DestroyImmediate removes only this component. The return keeps the rest of Start
            // from running on it.
            if (!u || !u.IsMine() || !XRDeviceManager.HasXR()){
                DestroyImmediate(this);
                return;
            }
            // Tool manager and device name come from the parent User. The serialized editor fields
            // are not read here.
            UserToolManager toolManager = u.XRToolManager;
            string device = u.DeviceName;
            
            // Both toggles start true, so the menu tip first reads "Turn tooltip off" and the
            // left-hand tip reads "Open Big Panel".
            menuOn = new ReactiveProperty<bool>(true);
            bigMenuOn = new ReactiveProperty<bool>(true);

            // Button presses are polled every frame. The activeSelf filter drops presses while the
            // object is inactive. AddTo ties the subscription to this component's lifetime.
            Observable.EveryUpdate()
                .Where(_ => gameObject.activeSelf && Input.GetKeyDown(KeyCode.JoystickButton0))
                .Subscribe(_ => menuOn.Value = !menuOn.Value)
                .AddTo(this);

            Observable.EveryUpdate()
                .Where(_ => gameObject.activeSelf && Input.GetKeyDown(KeyCode.JoystickButton2))
                .Subscribe(_ => bigMenuOn.Value = !bigMenuOn.Value)
                .AddTo(this);

            // This observable is cold, so each subscriber runs its own per-frame chain. It emits a
            // string every frame with no distinct filter, and it stays silent until toolManager is
            // non-null.
            toolSpecificTipStream =
                Observable.EveryUpdate()
                    .Where(_ => toolManager != null)
                    .Select(_ => toolManager.CurrentTool)
                    .Select((a) =>
                    {
                        // Any tool type not listed below falls through and shows "Invalid".
                        string str = "Invalid";
                        switch (a)
                        {
                            
                            case UserToolType.None:
                                // With no tool selected, the tip points the user at the menu.
                                str = "Point at Menu & Press Trigger".Localize();
                                break;
                            case UserToolType.FreeHandAnnotation:
                                str = "<b>" + "Draw annotation".Localize() + "</b>" + "\n" +
                                    "Hold trigger & drag. Release when done".Localize();
                                break;
                            case UserToolType.AxisMeasurement:
                                str = "<b>" + "Auto Measure".Localize() + "</b>" + "\n" +
                                    "Point at various measurement points & Press Trigger to leave markup".Localize();
                                break;
                            case UserToolType.Comment:
                                str = "<b>" + "Create Comment".Localize() + "</b>" + "\n" +
                                    "Place comment. Then edit it before posting".Localize();
                                break;
                            case UserToolType.CreateAndPlace:
                                str = "<b>" + "Create and Place".Localize() + "</b>" + "\n" +
                                    "Select object & point at location. Press trigger to place object".Localize();
                                break;
                            case UserToolType.Inspector:
                                str = "<b>" + "Inspect Element".Localize() + "</b>" + "\n" +
                                    "Point at BIM Element & Press Trigger".Localize();
                                break;
                            case UserToolType.ScreenShot:
                                str = "<b>" + "Take Screenshot".Localize() + "</b>" + "\n" +
                                    "Look at view to be captured & press trigger".Localize();
                                break;
                            case UserToolType.SectionCut:
                                str = "<b>" + "Section Cut".Localize() + "</b>" + "\n" +
                                    "Point & press trigger to start cutting plane. Hold trigger & drag to move cutting planes".Localize();
                                break;
                            case UserToolType.SunPlacement:
                                str = "<b>" + "Adjust Sunlight".Localize() + "</b>" + "\n" +
                                    "Hold trigger & drag. Release when done".Localize();
                                break;
                            case UserToolType.Teleport:
                                str = "<b>" + "Teleport".Localize() + "</b>" + "\n" +
                                    "Point at Location & Press Trigger".Localize();
                                break;
                            case UserToolType.TwoPointsMeasurement:
                                str = "<b>" + "2-Point Measure".Localize() + "</b>" + "\n" +
                                    "Point & Press trigger at 1st measurement point. Repeat for the 2nd point".Localize();
                                break;
                        }
                        return str;
                    }).Select((a) => { 
                        // Runs after the tool text has been chosen and replaces it whenever a
                        // child PointerManager reports the pointer is on a canvas. If there is no
                        // PointerManager, the tool text passes through.
                        if (GetComponentInChildren<PointerManager>() && GetComponentInChildren<PointerManager>().IsOnCanvas()) {
                            return "Interact with UI";
                        } else {
                            return a;
                        }
                    });

            SpawnToolTipFor(device); 
        }

        /// <summary>
        /// Picks a device profile and respawns all four tips. It relies on menuOn, bigMenuOn and
        /// toolSpecificTipStream from Start.
        /// </summary>
        void SpawnToolTipFor(string device)
        {
            // With ViveMenu.x = 0 the mirrored big-menu position is the same point, (0, .005,
            // -.02), but it is parented to the left hand.
            Vector3 joyPos = ViveJoy, trigPos = ViveTrigger, menPos = ViveMenu, bigMenuPos = new Vector3(ViveMenu.x *-1, ViveMenu.y, ViveMenu.z); // Default to Vive
            Vector3[] joyUnder = ViveJoyExtend, 
               trigUnder = ViveTriggerExtend, 
               menuUnder = ViveMenuExtend, 
               bigMenuUnder = ViveBigMenuExtend;

            // Passed as the third argument of SpawnToolTip. The Vive menu tip uses (0, .5); every
            // other profile below uses (1, .5) for both menu tips.
            Vector2 tooltipTypeMenu = new Vector2(0, .5f), tooltipTypeBigMenu = new Vector2(1f, .5f);

            // These checks are separate ifs, not else-if, so a later match overwrites an earlier
            // one. A name containing both "oculus" and "mixed" ends with MR values. A name
            // matching none of them keeps the Vive defaults. ToLower makes matching
            // case-insensitive.
            if (device.ToLower().Contains("oculus"))
            {
                joyPos = OculusJoy;
                trigPos = OculusTrigger;
                menPos = OculusMenu;
                bigMenuPos = OculusBigMenu;
                joyUnder = OculusJoyExtend;
                trigUnder = OculusTriggerExtend;
                menuUnder = OculusMenuExtend;
                bigMenuUnder = OculusMenuExtend;
                tooltipTypeMenu = new Vector2(1f, .5f);
                tooltipTypeBigMenu = new Vector2(1f, .5f);
            }

            if (device.ToLower().Contains("cosmos"))
            {
                joyPos = CosmosJoy;
                trigPos = CosmosTrigger;
                menPos = CosmosMenu;
                bigMenuPos = CosmosBigMenu;
                joyUnder = CosmosJoyExtend;
                trigUnder = CosmosTriggerExtend;
                menuUnder = CosmosMenuExtend;
                bigMenuUnder = CosmosMenuExtend;
                tooltipTypeMenu = new Vector2(1, .5f);
                tooltipTypeBigMenu = new Vector2(1f, .5f);
            }

            // Either "mixed" or "acer" selects MR. The big-menu x is mirrored, so MRMenu.x = -.014
            // becomes .014.
            if (device.ToLower().Contains("mixed") || device.ToLower().Contains("acer"))
            {
                joyPos = MRJoy;
                trigPos = MRTrigger;
                menPos = MRMenu;
                bigMenuPos = new Vector3(MRMenu.x * -1, MRMenu.y, MRMenu.z);
                joyUnder = MRJoyExtend;
                trigUnder = MRTriggerExtend;
                menuUnder = MRMenuExtend;
                bigMenuUnder = MRMenuExtend;
                tooltipTypeMenu = new Vector2(1f, .5f);
                tooltipTypeBigMenu = new Vector2(1f, .5f);
            }

            // Destroys the old tip object first so that repeated calls don't leave duplicates.
            if (joy)
                Destroy(joy.gameObject);
            // The joystick text is fixed at spawn. A name containing "vive" but not "cosmos" gets
            // the forward/backward text, so "Vive Cosmos" gets "Push to move around".
            joy = SpatialToolTip.SpawnToolTip(transform, joyPos, joyUnder, new Vector2(0, .5f), 
                new ReactiveProperty<string>(device.ToLower().Contains("vive") && !device.ToLower().Contains("cosmos") ? "Press to move forward or backward".Localize() : "Push to move around".Localize()),
                menuOn);

            if (trigger)
                Destroy(trigger.gameObject);
            // The trigger tip shows the per-frame tool or UI prompt from Start.
            trigger = SpatialToolTip.SpawnToolTip(transform, 
                trigPos, trigUnder, new Vector2(1, .5f), toolSpecificTipStream, 
                menuOn);

            if (menu)
                Destroy(menu.gameObject);
            // The text describes the action of the next press: while menuOn is true it reads "Turn
            // tooltip off". DistinctUntilChanged sends only real changes. A fixed true property
            // replaces menuOn in the last slot.
            menu = SpatialToolTip.SpawnToolTip(transform, 
                menPos, menuUnder, tooltipTypeMenu,
                menuOn.Select((a) => {
                    if (!a) {
                        return "Turn tooltip on".Localize();
                    }
                    return "Turn tooltip off".Localize();
                }).DistinctUntilChanged(),
                new ReactiveProperty<bool>(true));

            if (menuLeft)
                Destroy(menuLeft.gameObject);
            // Anchored to the local rig's left hand rather than this transform. bigMenuOn true
            // shows "Open Big Panel" and false shows "Close Big Panel".
            menuLeft = SpatialToolTip.SpawnToolTip(User.LocalInstance.XRRig.LeftHand,
                bigMenuPos, bigMenuUnder, tooltipTypeBigMenu,
                bigMenuOn.Select((a) =>
                {
                    if (!a)
                    {
                        return "Close Big Panel".Localize();
                    }
                    return "Open Big Panel".Localize();
                }).DistinctUntilChanged(),
                new ReactiveProperty<bool>(true));
        }
    }
}
