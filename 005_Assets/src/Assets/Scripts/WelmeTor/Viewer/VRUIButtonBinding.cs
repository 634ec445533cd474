/*
 * A uGUI button view whose looks and click behaviour come from reactive bindings, which Awake
 * registers by name. The listeners started in OnEnable all lead to UpdateAppearance. It uses
 * StateIsActive to pick the NormalState or ActiveState image, chooses a colour from a four-entry
 * palette by active and disabled state, and passes it to setColor, which adds the hover, press,
 * multiplier and opacity effects. The pointer handlers keep hover and press flags and hand
 * vertical drags of more than 20 units to a parent ScrollRect. On release they either end that
 * scroll or call ButtonOnClick, which toggles or sets the bound value.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UIFromCode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.XR;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI;
using XRC.SmartCast.UI;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;


namespace WelmeTor.Viewer
{
    public class VRUIButtonBinding : UIViewBase, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler,
        UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler
    {
        /// <summary>
        /// Concrete non-generic subclass so Unity can serialize the binding field in the inspector;
        /// the string, bool and float subclasses below follow the same pattern.
        /// </summary>
        [Serializable]
        public class ReactiveStructBindingObject : ReactiveStructBinding<object> { }

        //Button click does nothing if the Value does not have reactive connection
        public ReactiveStructBindingObject ButtonValue = new ReactiveStructBindingObject();

        [Serializable]
        public class ReactiveStructBindingString : ReactiveStructBinding<string> { }

        /// <summary>
        /// Shown in TextComponent by UpdateAppearance, but only while the binding has a reactive
        /// connection.
        /// </summary>
        public ReactiveStructBindingString Text = new ReactiveStructBindingString();

        [Serializable]
        public class ReactiveStructBindingBool : ReactiveStructBinding<bool> { }

        /// <summary>
        /// Its listener sets _button.interactable to the inverse of the value, and UpdateAppearance
        /// reads the disabled look from interactable rather than from this binding.
        /// </summary>
        public ReactiveStructBindingBool Disable = new ReactiveStructBindingBool();

        [Serializable]
        public class ReactiveStructBindingFloat : ReactiveStructBinding<float> { }
        /// <summary>
        /// Sprite name loaded from Resources under "UI Graphics/" and assigned to both state
        /// images.
        /// </summary>
        public ReactiveStructBindingString Icon = new ReactiveStructBindingString();
        /// <summary>
        /// Multiplies the alpha of the image colour and of the text colour base; TextOpacity then
        /// further multiplies the text alpha only.
        /// </summary>
        public ReactiveStructBindingFloat Opacity = new ReactiveStructBindingFloat();
        public ReactiveStructBindingFloat TextOpacity = new ReactiveStructBindingFloat();

        /// <summary>
        /// When connected, this decides the active state and ButtonValue is ignored for that
        /// purpose.
        /// </summary>
        public ReactiveStructBindingBool Selected = new ReactiveStructBindingBool();

        /// <summary>
        /// If true, on button pressed, set the object value to RadioButtonValue instead of toggling it
        /// </summary>
        public bool UseAsRadioButton = false;
        /// <summary>
        /// Converted with UIContext.ChangeTypeNoExp to the runtime type of the current value before
        /// it is assigned or compared.
        /// </summary>
        public string RadioButtonValue = "";

        /// <summary>
        /// Fetched in OnEnable; when there is no Button, the hover handlers return early, the
        /// button is never drawn disabled, and release still clicks.
        /// </summary>
        private UnityEngine.UI.Button _button;

        /// <summary>
        /// Shared default palette, keyed by the four state names that _colorCode also uses;
        /// SetColor with recover copies it back into _colorCode.
        /// </summary>
        public static readonly Dictionary<string, Color> VRUIColorCode = new Dictionary<string, Color>
        {
            { "IconSelected", new Color32(238, 150, 5, 255) },
            { "IconUnselected", new Color32(170, 170, 170, 255) },
            { "IconDeactivated", new Color32(85, 85, 85, 128) },
            { "IconDeactivatedSelected", new Color32(238, 150, 5, 128) }
        };

        public bool ChangeTextColor = true;

        public TextMeshProUGUI[] ExtraTextComponents;
        [HideInInspector] public TMPro.TextMeshProUGUI TextComponent;
        public UnityEngine.UI.Image NormalState;
        public UnityEngine.UI.Image ActiveState;
        /// <summary>
        /// Its alpha is set to 1 while hovering and 0 otherwise; OnEnable starts it at 0.
        /// </summary>
        public Graphic HoverOverlay;
        /// <summary>
        /// Active only while the state is active, and only when ButtonValue or Selected is
        /// connected.
        /// </summary>
        public UnityEngine.UI.Graphic ActiveOverlay;

        /// <summary>
        /// Keeps the unselected or deactivated colour even when active, and colours the text from
        /// colorIgnoreSelection.
        /// </summary>
        public bool UseCheckBoxStyle = false;
        /// <summary>
        /// Suppresses the hover tint and the hover overlay while the state is active.
        /// </summary>
        public bool DisableHoverForActiveState;
        /// <summary>
        /// Chooses the darkening hover formula in setColor; with UseColorScheme, the scheme's
        /// per-state flags are used instead.
        /// </summary>
        public bool DarkenHoverStyle;

        [HideInInspector]
        //event to be called when button is clicked.  Fallback for more explicit prefab styles
        public Action OnButtonClicked = null;

        /// <summary>
        /// When true, OnEnable rebuilds _colorCode from ColorScheme, and UpdateAppearance reads
        /// _colorCode instead of VRUIColorCode.
        /// </summary>
        public bool UseColorScheme;
        /// <summary>
        /// Start clears this unless the button sits under an XR user root for which
        /// UserUIRoot.IsMine holds.
        /// </summary>
        public bool IssueHaptics = true;
        public VRCButtonColorScheme ColorScheme = new VRCButtonColorScheme
        {
            Disable = new Color32(85, 85, 85, 128),
            SelectedDisable = new Color32(238, 150, 5, 128),
            Normal = new Color32(170, 170, 170, 255),
            DarkenNormalHover = false,
            Selected = new Color32(238, 150, 5, 255),
            DarkenSelectedHover = false
        };
        /// <summary>
        /// Set by SetColor; together with UseColorScheme it selects _colorCode over VRUIColorCode.
        /// </summary>
        private bool _customColor = false;

        /// <summary>
        /// Multiplies every channel of the image colour, alpha included; SetColor with recover
        /// restores the value captured in Awake.
        /// </summary>
        public float ColorMultiplier = 1;

        /// <summary>
        /// The state image now shown; OnEnable sets it to null so the first UpdateAppearance
        /// activates the correct image.
        /// </summary>
        private UnityEngine.UI.Image _currentStateImage;

        /// <summary>
        /// Drives the hover tint; _unityHovering holds the raw enter/exit state so it can be
        /// restored after a press or scroll.
        /// </summary>
        private bool _hovering = false;
        /// <summary>
        /// Last colour given to SetColor; a repeated non-recover call with the same colour does
        /// nothing.
        /// </summary>
        private Color _color;
        private float _originMultiplier;
        /// <summary>
        /// Per-instance palette that starts equal to VRUIColorCode; OnEnable replaces it under
        /// UseColorScheme, and SetColor rewrites it.
        /// </summary>
        private Dictionary<string, Color> _colorCode = new Dictionary<string, Color>
        {
            { "IconSelected", new Color32(238, 150, 5, 255) },
            { "IconUnselected", new Color32(170, 170, 170, 255) },
            { "IconDeactivated", new Color32(85, 85, 85, 128) },
            { "IconDeactivatedSelected", new Color32(238, 150, 5, 128) }
        };

        /// <summary>
        /// Invoked at the end of ButtonOnClick whenever ButtonValue is connected and non-null, even
        /// if the value's type matched no branch.
        /// </summary>
        public UnityEngine.Events.UnityEvent PostClickCustomEvent;

        /// <summary>
        /// Called from OnPointerUp. OnButtonClicked runs first, even when no value is bound.
        /// </summary>
        public void ButtonOnClick()
        {
            if (OnButtonClicked != null)
            {
                OnButtonClicked(); //callback to explicit prefab class
            }

            if (!ButtonValue.HasReactiveConnection())
            {
                return;
            }

            object curval = ButtonValue.Value;

            if (curval == null)
            {
                return; //nothing to do
            }


            // Radio mode sets the value rather than toggling it, so clicking an already selected
            // radio button leaves it selected.
            if (UseAsRadioButton)
            {
                //need to convert the new value
                ButtonValue.Value = UIContext.ChangeTypeNoExp(RadioButtonValue, curval.GetType(), "unknown");
            }

            else if (curval is bool)
            {
                // A bool value is flipped.
                ButtonValue.Value = !((bool)curval);
            }
            else if (curval is float)
            {
                // A float value acts as a toggle around 0.5: 0.7 becomes 0, and 0.3 or exactly 0.5
                // becomes 1; values of other types are left unchanged.
                ButtonValue.Value = ((float)curval > 0.5f ? 0f : 1f);
            }
            PostClickCustomEvent.Invoke();
        }

        /// <summary>
        /// Used only by UpdateAppearance. Selected takes priority; otherwise the state is derived
        /// from ButtonValue in the same way ButtonOnClick interprets it.
        /// </summary>
        private bool StateIsActive()
        {
            if (Selected.HasReactiveConnection())
            {
                if (ButtonValue.HasReactiveConnection())
                {
                    Debug.LogWarning("[Button binding] Both Selected and ButtonValue binding exist, Use Selected, this may not be desired behaviour....");
                }
                return Selected.Value;
            }
            
            if (!ButtonValue.HasReactiveConnection())
            {
                return false;
            }

            object curval = ButtonValue.Value;

            if (curval == null)
            {
                return false;
            }

            if (UseAsRadioButton)
            {
                // Active when the current value equals RadioButtonValue converted to the same
                // runtime type.
                return curval.Equals(UIContext.ChangeTypeNoExp(RadioButtonValue, curval.GetType(), ButtonValue.Binding));
                //convert radiobuttonvalue
            }

            if (curval is bool boolval)
            {
                return boolval == true;
            }
            if (curval is float floatval)
            {
                // Same 0.5 threshold as the float toggle in ButtonOnClick, so a click always flips
                // the displayed state.
                return floatval > 0.5f;
            }
            return false;
        }

        /// <returns>Whether the button is disabled with a bound variable (the button itself is not disabled)</returns>
        private bool IsButtonDisabled()
        {
            // Reads the binding directly rather than _button.interactable; the hover handlers use
            // it.
            return Disable.HasReactiveConnection() && Disable.Value;
        }

        public void SetText(string text)
        {
            if (TextComponent != null)
            {
                TextComponent.text = text;
            }
        }

        /// <summary>
        /// Called by every binding listener and pointer handler; it recomputes everything from
        /// current state, so repeated calls are harmless.
        /// </summary>
        public void UpdateAppearance()
        {
            if (TextComponent != null)
            {
                if (Text.HasReactiveConnection())
                {
                    SetText(Text.Value);
                }
            }

            bool active = false;
            // With neither binding connected, the normal image is always shown and active stays
            // false.
            if (ButtonValue.HasReactiveConnection() || Selected.HasReactiveConnection())
            {
                active = StateIsActive();
                var newStateImage = active ? ActiveState : NormalState;
                // GameObjects are toggled only when the chosen image changes.
                if (newStateImage != _currentStateImage)
                {
                    if (_currentStateImage != null)
                    {
                        _currentStateImage.gameObject.SetActive(false);
                    }
                    _currentStateImage = newStateImage;
                    if (_currentStateImage != null)
                    {
                        _currentStateImage.gameObject.SetActive(true);
                    }
                }

                if (ActiveOverlay)
                    ActiveOverlay.gameObject.SetActive(active);
            }
            else
            {
                _currentStateImage = NormalState;
                if (ActiveState != null)
                {
                    ActiveState.gameObject.SetActive(false);
                }
                if (NormalState != null)
                {
                    NormalState.gameObject.SetActive(true);
                }
            }
            
            // Without a Button component, the button is never treated as disabled.
            bool disabled = _button != null && !_button.interactable;
            bool useCustomColor = _customColor || UseColorScheme;
            Color col;
            Color colorIgnoreSelection;
            if (!disabled)
            {
                // Enabled colours: IconSelected when active and not checkbox style, otherwise
                // IconUnselected. colorIgnoreSelection is Unselected when enabled and Deactivated
                // when disabled.
                col = active && !UseCheckBoxStyle ? (useCustomColor ? _colorCode["IconSelected"] : VRUIColorCode["IconSelected"]) : (useCustomColor ? _colorCode["IconUnselected"] : VRUIColorCode["IconUnselected"]);
                colorIgnoreSelection = useCustomColor ? _colorCode["IconUnselected"] : VRUIColorCode["IconUnselected"];
            }
            else
            {
                colorIgnoreSelection = useCustomColor ? _colorCode["IconDeactivated"] : VRUIColorCode["IconDeactivated"];
                if (UseCheckBoxStyle)
                {
                    col = (useCustomColor ? _colorCode["IconDeactivated"] : VRUIColorCode["IconDeactivated"]);
                }
                else
                {
                    // Disabled without checkbox style: IconDeactivatedSelected when active,
                    // otherwise IconDeactivated.
                    col = active ? (useCustomColor ? _colorCode["IconDeactivatedSelected"] : VRUIColorCode["IconDeactivatedSelected"]) : (useCustomColor ? _colorCode["IconDeactivated"] : VRUIColorCode["IconDeactivated"]);
                }
            }

            setColor(col, colorIgnoreSelection, disabled, active);
        }

        /// <summary>
        /// Applies, in order, hover and press brightening, the hover overlay, ColorMultiplier and
        /// Opacity, then writes the result to the state image, the texts and the Button ColorBlock.
        /// </summary>
        private void setColor(Color col, Color colorIgnoreSelection, bool disabled, bool isStateActive)
        {
            bool shouldHover = !(DisableHoverForActiveState && isStateActive) && _hovering;
            bool shouldDarken = DarkenHoverStyle;
            if (UseColorScheme)
            {
                shouldDarken = isStateActive ? ColorScheme.DarkenSelectedHover : ColorScheme.DarkenNormalHover;
            }
            if (!disabled)
            {
                if (shouldHover)
                {
                    var originalCol = col.a;
                    var originalColorIgnoreSelection = colorIgnoreSelection.a;
                    // Brightening multiplies each channel by 1.2, so 0.667 becomes 0.8. Darkening
                    // moves the channel away from white, so 0.667 becomes 1-(0.333*1.2)=0.6. The
                    // alpha is then reset because darkening would lower it: an alpha of 0.5 would
                    // become 0.4.
                    col = shouldDarken ? Color.white - (Color.white - col) * 1.2f : col * 1.2f;
                    col.a = originalCol * 1.2f;
                    // In darken mode the ignore-selection colour is halved instead, and its alpha
                    // is then reset the same way.
                    colorIgnoreSelection = shouldDarken ? colorIgnoreSelection / 2 : colorIgnoreSelection * 1.2f;
                    colorIgnoreSelection.a = originalColorIgnoreSelection * 1.2f;
                }

                // Pressing applies the same step again on top of hover, so a hovered, pressed
                // channel goes 0.667 to 0.8 to 0.96 in brighten mode.
                if (isButtonDown())
                {
                    var originalCol = col.a;
                    var originalColorIgnoreSelection = colorIgnoreSelection.a;
                    col = shouldDarken ? Color.white - (Color.white - col) * 1.2f : col * 1.2f;
                    col.a = originalCol * 1.2f;
                    colorIgnoreSelection = shouldDarken ? colorIgnoreSelection / 2 : colorIgnoreSelection * 1.2f;
                    colorIgnoreSelection.a = originalColorIgnoreSelection * 1.2f;
                }
            }

            // The overlay follows shouldHover even when the button is disabled.
            if (HoverOverlay)
            {
                var hc = HoverOverlay.color;
                hc.a = shouldHover ? 1 : 0;
                HoverOverlay.color = hc;
            }

            col *= ColorMultiplier;
            if (Opacity.HasReactiveConnection())
            {
                // For example, alpha 1 with multiplier 1 and Opacity 0.5 gives 0.5.
                col.a *= Opacity.Value;
                colorIgnoreSelection.a *= Opacity.Value;
            }

            if (_currentStateImage != null)
            {
                _currentStateImage.color = col;
            }

            if (TextComponent != null)
            {
                if (ChangeTextColor)
                {
                    // Checkbox-style text takes the unselected colour, so the text never turns the
                    // selected colour.
                    Color textColor = UseCheckBoxStyle ? ColorMultiplier * colorIgnoreSelection : col;
                    if (TextOpacity.HasReactiveConnection())
                    {
                        textColor.a *= TextOpacity.Value;
                    }
                    TextComponent.color = textColor;
                }
            }

            // Extra texts copy the main text's final colour, so nothing changes for them when
            // TextComponent is missing.
            foreach (TextMeshProUGUI text in ExtraTextComponents)
            {
                if (TextComponent != null)
                {
                    if (ChangeTextColor)
                    {
                        //extra text components should match the main component
                        text.color = TextComponent.color;
                    }
                }
            }
            // All four ColorBlock states get the same colour, so the Button's own transitions
            // don't override the tint computed here.
            if (_button != null)
            {
                //set the button color block
                ColorBlock block = _button.colors;
                block.disabledColor = col;
                block.highlightedColor = col;
                block.normalColor = col;
                block.pressedColor = col;
                _button.colors = block;
            }
        }

        /// <summary>
        /// The ButtonValue field is registered under the name "Value".
        /// </summary>
        private void Awake()
        {

            // Captures the inspector multiplier so that SetColor with recover can restore it.
            _originMultiplier = ColorMultiplier;
            RegisterBinding("Value", ButtonValue);
            RegisterBinding("Text", Text);
            RegisterBinding("Disable", Disable);
            RegisterBinding("Icon", Icon);
            RegisterBinding("Opacity", Opacity);
            RegisterBinding("TextOpacity", TextOpacity);
            RegisterBinding("Selected", Selected);
        }

        private void OnEnable()
        {
            // Hides both images and the overlay and clears the hover alpha, so the
            // UpdateAppearance at the end shows exactly one image.
            _currentStateImage = null;
            if (ActiveOverlay)
            {
                ActiveOverlay.gameObject.SetActive(false);
            }
            if (ActiveState) ActiveState.gameObject.SetActive(false);
            if (NormalState) NormalState.gameObject.SetActive(false);
            if (HoverOverlay)
            {
                HoverOverlay.color = new Color(HoverOverlay.color.r,
                    HoverOverlay.color.g, HoverOverlay.color.b, 0);
            }

            if (UseColorScheme)
            {
                // This replaces _colorCode on every enable, so colours set earlier with SetColor
                // are lost.
                _colorCode = new Dictionary<string, Color>
                {
                    { "IconSelected", ColorScheme.Selected },
                    { "IconUnselected", ColorScheme.Normal },
                    { "IconDeactivated", ColorScheme.Disable },
                    { "IconDeactivatedSelected", ColorScheme.SelectedDisable }
                };
            }

            _button = GetComponent<UnityEngine.UI.Button>();

            ButtonValue.StartToListen(x =>
            {
                UpdateAppearance();
            });

            Text.StartToListen(x =>
            {
                UpdateAppearance();
            });

            // Acts only when a Button exists, since the disabled look is read from its
            // interactable flag.
            Disable.StartToListen(x =>
            {
                if (_button != null)
                {
                    _button.interactable = !Disable.Value;
                    UpdateAppearance();
                }
            });

            Icon.StartToListen(x =>
            {
                // The same sprite goes to both state images, so the state shows only through
                // colour and image visibility.
                Sprite s = Resources.Load<Sprite>("UI Graphics/" + x);
                if (NormalState != null)
                {
                    NormalState.sprite = s;
                }
                if (ActiveState != null)
                {
                    ActiveState.sprite = s;
                }
                UpdateAppearance();
            });

            Opacity.StartToListen(x =>
            {
                UpdateAppearance();
            });

            TextOpacity.StartToListen(x =>
            {
                UpdateAppearance();
            });

            Selected.StartToListen(x =>
            {
                UpdateAppearance();
            });

            // Legacy Text, including inactive text, is converted before TextComponent is looked
            // up, so the lookup finds the TextMeshPro component.
            Text text = GetComponentInChildren<Text>(true);

            if (text != null)
            {
                VRCGOUtil.ConvertToTextMeshPro(text);
            }

            TextComponent = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);

            UpdateAppearance();
        }

        private void Start()
        {
            var rt = this.GetComponent<Transform>();
            var isAttachedToXRUser = UserUIRoot.IsXR(rt) && UserUIRoot.IsMine(rt);
            if (!isAttachedToXRUser)
            {
                //XR haptics are sent manually
                IssueHaptics = false;
            }
        }

        /// <summary>
        /// Clears the hover, press and drag state so that a re-enabled button starts unhovered and
        /// unpressed.
        /// </summary>
        private void OnDisable()
        {
            ButtonValue.StopListening();
            Text.StopListening();
            Disable.StopListening();
            Icon.StopListening();
            Opacity.StopListening();
            TextOpacity.StopListening();
            _hovering = false;
            _unityHovering = false;
            _dragAccum = 0;
            _buttonDown = false;
        }

        /// <summary>
        /// Vertical pointer movement accumulated since the press or drag start.
        /// </summary>
        private float _dragAccum;

        /// <summary>
        /// True once the gesture was handed to the ScrollRect; it suppresses the press tint and the
        /// click on release.
        /// </summary>
        private bool _convertedToContentDrag;
        private bool _buttonDown;
        private bool _unityHovering;


        public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            _dragAccum = 0f;
        }

        private bool isButtonDown()
        {
            return _buttonDown && !_convertedToContentDrag;
        }

        /// <summary>
        /// With deltas of 8, 8 and 6, the sum reaches 22 on the third event; that event starts the
        /// ScrollRect drag and is also forwarded to it. Horizontal movement is ignored, and without
        /// a parent ScrollRect the release still clicks.
        /// </summary>
        public void OnDrag(UnityEngine.EventSystems.PointerEventData data)
        {
            var sr = GetComponentInParent<ScrollRect>();
            if (sr != null)
            {
                if (!_convertedToContentDrag)
                {
                    _dragAccum += data.delta.y;
                    if (Mathf.Abs(_dragAccum) > 20)
                    {
                        sr.OnBeginDrag(data);
                        _convertedToContentDrag = true;
                        _hovering = false;
                        UpdateAppearance();
                    }
                }

                if (_convertedToContentDrag && sr != null)
                {
                    sr.OnDrag(data);
                }
            }
        }

        public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Only the left button presses or clicks.
            if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left) return;
            _buttonDown = true;
            _dragAccum = 0;
            UpdateAppearance();
        }

        /// <summary>
        /// Release either ends the scroll drag or clicks; the click is skipped when the Button is
        /// not interactable.
        /// </summary>
        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left) return;
            _buttonDown = false;

            if (_convertedToContentDrag)
            {
                _convertedToContentDrag = false;
                var sr = GetComponentInParent<ScrollRect>();
                if (sr)
                {
                    sr.OnEndDrag(eventData);
                    _hovering = _unityHovering;
                }
            }
            else
            {
                if (_button == null || _button.interactable)
                {
                    ButtonOnClick();
                }
            }
            // Hover is restored from the raw enter/exit state, because enter and exit events were
            // ignored while the button was pressed.
            _hovering = _unityHovering;
            UpdateAppearance();
        }

        /// <summary>
        /// When the button is disabled, it returns before recording _unityHovering.
        /// </summary>
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (_button == null || !_button.interactable || IsButtonDisabled())
            {
                return;
            }
            _unityHovering = true;
            if (_buttonDown ) return; //dont hover while the button is held down
            if (eventData.dragging) return; //dont hover when dragging
            _hovering = true;
            UpdateAppearance();
            if (IssueHaptics)
            {
                // Haptics go to the right-hand XR node only.
                XRDeviceManager.SendHaptics(XRNode.RightHand);
            }
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (_button == null || !_button.interactable || IsButtonDisabled())
            {
                return;
            }
            _unityHovering = false;
            if (_buttonDown) return; //dont un-hover while the button is held down
            if (eventData.dragging) return; //dont un-hover when dragging
            _hovering = false;
            UpdateAppearance();
        }

        /// <summary>
        /// With recover, it restores the defaults and the original multiplier. Otherwise it derives
        /// four shades from one colour: for 0.45 grey, selected is 0.5, unselected is 0.45, and
        /// deactivated is 0.643 with 0.8 alpha.
        /// </summary>
        public void SetColor(UnityEngine.Color color, bool recover = false, bool darkenHover = false)
        {
            if (recover)
            {
                _colorCode["IconSelected"] = VRUIColorCode["IconSelected"];
                _colorCode["IconUnselected"] = VRUIColorCode["IconUnselected"];
                _colorCode["IconDeactivated"] = VRUIColorCode["IconDeactivated"];
                _colorCode["IconDeactivatedSelected"] = VRUIColorCode["IconDeactivatedSelected"];
                _color = color;
                _customColor = false;
                DarkenHoverStyle = false;
                ColorMultiplier = _originMultiplier;
                UpdateAppearance();
            }
            else
            {
                // Since recover also stores _color, calling again with that same colour afterwards
                // is skipped.
                if (_color != color)
                {
                    _customColor = true;
                    _colorCode["IconSelected"] = new UnityEngine.Color(color.r / 0.9f, color.g / 0.9f, color.b / 0.9f, color.a);
                    _colorCode["IconUnselected"] = new UnityEngine.Color(color.r, color.g, color.b, color.a);
                    _colorCode["IconDeactivated"] = new UnityEngine.Color(color.r / 0.7f, color.g / 0.7f, color.b / 0.7f, 0.8f * color.a);
                    // Green uses the 0.9 divisor here while red and blue use 0.7.
                    _colorCode["IconDeactivatedSelected"] = new UnityEngine.Color(color.r / 0.7f, color.g / 0.9f, color.b / 0.7f, 0.8f * color.a);
                    _color = color;
                    DarkenHoverStyle = darkenHover;
                    UpdateAppearance();
                }
            }
        }
    }
}
