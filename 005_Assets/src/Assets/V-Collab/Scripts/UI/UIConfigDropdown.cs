/*
 * Builds a settings menu from code when the object starts: render mode and navigation mode groups
 * always, and on non-XR layouts a camera-controls group and a presentation-tool group. Each group
 * is a set of radio buttons that share one reactive property, seeded from a global dictionary
 * ("Session", "Settings", or "VRUI"/"KBUI"). A subscription on each property writes a change back
 * to the global dictionary only when the stored value differs. The order of the `context` calls
 * sets the order of labels, spacers and buttons in the layout.
 */
using UIFromCode;
using UniRx;
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{
    public class UIConfigDropdown : MonoBehaviour
    {
        /// <summary>
        /// Prefab instantiated for every radio button in the menu; its `VRUIButtonBinding` must
        /// have at least one entry in `ExtraTextComponents`, because the non-XR code writes to
        /// index 0.
        /// </summary>
        [SerializeField] private GameObject _configButtonPrefab;
        [SerializeField] private GameObject _centerAlignedTextLabel;

        private void Start()
        {
            var isXR = UserUIRoot.IsXR(transform);
            // Walk and pointer modes are read from and written to this dictionary, so XR and
            // keyboard layouts keep separate values.
            var globalMode = isXR ? "VRUI" : "KBUI";
            var renderingMode = ReactiveStruct.GetGlobalDict("Session").GetValueAsObservable<float>("RenderingMode").ToReactiveProperty();
            var walkMode = ReactiveStruct.GetGlobalDict(globalMode).GetValueAsObservable<bool>("WalkMode").ToReactiveProperty();
            // Polled every frame, but `DistinctUntilChanged` means it only emits when the local
            // user enters or leaves the welcome room.
            var inWelcomeRoom = Observable.EveryUpdate().Select(x => User.LocalInstance.InWelcomeRoom).DistinctUntilChanged().ToReactiveProperty();
            var orbitMode = ReactiveStruct.GetGlobalDict("Settings").GetValueAsObservable<bool>("OrbitMode").ToReactiveProperty();

            var context = new UIContext(gameObject);

            context.TextLabel("Render Mode".Localize(), _centerAlignedTextLabel);
            context.Space(4);
            // A radio button counts as selected when `renderingMode` equals its value (here 0, 1,
            // 3 and 4), and clicking it writes that value into the shared property.
            var normalButton = context.RadioButtonAsButton("Normal".Localize(), new UIBinding(renderingMode), 0f, _configButtonPrefab)
                .Set("Icon", "Teapot Normal");
            var sketchButton = context.RadioButtonAsButton("Sketch".Localize(), new UIBinding(renderingMode), 1f, _configButtonPrefab)
                .Set("Icon", "Teapot Sketch");
            var xRayButton = context.RadioButtonAsButton("X-Ray".Localize(), new UIBinding(renderingMode), 3f, _configButtonPrefab)
                .Set("Icon", "Teapot X-Ray");
            var highQualityButton = context.RadioButtonAsButton("High Quality".Localize(), new UIBinding(renderingMode), 4f, _configButtonPrefab)
                .Set("Icon", "Teapot High Quality");
            // On non-XR layouts the first extra text slot of each button gets a short hint label.
            if (!isXR)
            {
                normalButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "1";
                sketchButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "2";
                xRayButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "3";
                highQualityButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "4";
            }

            // Pushes a selection back to "Session/RenderingMode". The equality check skips the
            // write when the global already holds the value, for example when the value has just
            // been read from it.
            renderingMode.DistinctUntilChanged().Subscribe(a =>
            {
                if (!ReactiveStruct.GetGlobalValue<float>("Session", "RenderingMode").Equals(a))
                    ReactiveStruct.SetGlobalValue("Session", "RenderingMode", a);
            }).AddTo(this);

            context.Space(15);
            context.TextLabel("Navigation Mode".Localize(), _centerAlignedTextLabel);
            context.Space(4);
            // Both navigation buttons are bound to `inWelcomeRoom` through "Disable", so they are
            // disabled whenever the local user is in the welcome room.
            var walkButton = context.RadioButtonAsButton("Walk mode".Localize(), new UIBinding(walkMode), true, _configButtonPrefab)
                .Set("Icon", "WalkMode").Bind("Disable", (UIBinding)inWelcomeRoom);
            var flyButton = context.RadioButtonAsButton("Fly mode".Localize(), new UIBinding(walkMode), false, _configButtonPrefab)
                .Set("Icon", "FlyMode").Bind("Disable", (UIBinding)inWelcomeRoom);
            // The tooltip shows "Disabled in room" only while the buttons are disabled; otherwise
            // its text is empty.
            TooltipHoverTrigger.AttachHoverTipTrigger(walkButton.gameObject, inWelcomeRoom,
                inWelcomeRoom.Select(a => a ? "Disabled in room".Localize() : "").ToReactiveProperty());
            TooltipHoverTrigger.AttachHoverTipTrigger(flyButton.gameObject, inWelcomeRoom,
                inWelcomeRoom.Select(a => a ? "Disabled in room".Localize() : "").ToReactiveProperty());

            walkMode.DistinctUntilChanged().Subscribe(a =>
            {
                // The walk mode is written back to the same per-layout dictionary it was read
                // from.
                if (ReactiveStruct.GetGlobalValue<bool>(globalMode, "WalkMode") != a)
                    ReactiveStruct.SetGlobalValue(globalMode, "WalkMode", a);
            }).AddTo(this);

            if (!isXR)
            {
                walkButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "Space".Localize();
                flyButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "Space".Localize();
            }

            context.Space(15);

            if (!isXR)
            {
                // The camera-controls group is left out entirely when the cave settings are
                // active, so `orbitMode` then has no buttons and no write-back subscription.
                if (!GlobalData.Settings.caveSettings.IsActive)
                {
                    context.TextLabel("Camera Controls".Localize(), _centerAlignedTextLabel);
                    context.Space(4);
                    var defaultControlsButton = context.RadioButtonAsButton("WelmeTor Default Controls".Localize(), new UIBinding(orbitMode), false, _configButtonPrefab)
                        .Set("Icon", "WelmeTorControl");
                    var revitControlsButton = context.RadioButtonAsButton("Revit Controls".Localize(), new UIBinding(orbitMode), true, _configButtonPrefab)
                        .Set("Icon", "RevitControl");
                    // These two buttons get an empty hint label instead of a key hint.
                    defaultControlsButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "";
                    revitControlsButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "";

                    orbitMode.DistinctUntilChanged().Subscribe(a =>
                    {
                        if (ReactiveStruct.GetGlobalValue<bool>("Settings", "OrbitMode") != a)
                            ReactiveStruct.SetGlobalValue("Settings", "OrbitMode", a);
                    }).AddTo(this);
                    context.Space(15);
                }

                context.TextLabel("Presentation Tool".Localize(), _centerAlignedTextLabel);
                context.Space(4);
                // Pointer mode is only read, shown and written back on non-XR layouts.
                var pointerMode = ReactiveStruct.GetGlobalDict(globalMode).GetValueAsObservable<bool>("PointerMode").ToReactiveProperty();
                var cursorButton = context.RadioButtonAsButton("Cursor Mode".Localize(), new UIBinding(pointerMode), false, _configButtonPrefab)
                    .Set("Icon", "CursorMode");
                var pointerButton = context.RadioButtonAsButton("Pointer Mode".Localize(), new UIBinding(pointerMode), true, _configButtonPrefab)
                    .Set("Icon", "PointerMode");
                if (!isXR)
                {
                    pointerButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "P";
                    cursorButton.gameObject.GetComponent<VRUIButtonBinding>().ExtraTextComponents[0].text = "P";
                }

                pointerMode.DistinctUntilChanged().Subscribe(a =>
                {
                    if (ReactiveStruct.GetGlobalValue<bool>(globalMode, "PointerMode") != a)
                        ReactiveStruct.SetGlobalValue(globalMode, "PointerMode", a);
                }).AddTo(this);
            }

            // Only XR layouts get a Return button, and it closes the menu by deactivating this
            // GameObject.
            if (isXR)
            {
                context.Space(10);
                context.Button("Return".Localize(), () => gameObject.SetActive(false));
            }
        }
    }
}
