/*
 * Drives a VR UI button from reactive bindings. It registers seven named bindings and listens to
 * them while enabled, and on each change it works out which state image to show and what tint the
 * image, labels and Unity Button get. Pointer events feed the same path: press, hover and drag
 * flags live in fields that UpdateAppearance and setColor read. A release that did not become a
 * scroll calls ButtonOnClick to flip or set the bound value. A vertical drag past a threshold is
 * handed to a parent ScrollRect or IOSA scroller instead. Colors come from the shared static table
 * or from a per-instance table that SetColor or the color scheme overwrite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Com.TheFallenGames.OSA.Core;

namespace UIFromCode
{
    #pragma warning disable 0649

    /// <summary>
    /// Clicks are raised from OnPointerUp rather than from the Button's onClick, which lets a drag
    /// that has turned into a scroll cancel the click.
    /// </summary>
    public class VRUIButtonBinding : UIViewBase, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler
    {
        /// <summary>
        /// Default tint for each state, keyed by the names UpdateAppearance looks up. It is used
        /// when neither a custom color nor the color scheme is active, and SetColor with recover
        /// copies it back into _colorCode.
        /// </summary>
        public static readonly Dictionary<string, Color> VRUIColorCode = new Dictionary<string, Color>()
        {
            { "IconSelected", new Color32(238, 150, 5, 255) },
            { "IconUnselected", new Color32(170, 170, 170, 255) },
            { "IconDeactivated", new Color32(85, 85, 85, 128)},
            { "IconDeactivatedSelected", new Color32(238, 150, 5, 128) },
        };

        /// <summary>
        /// These non-generic subclasses exist so Unity can serialize the generic binding fields and
        /// show them in the Inspector.
        /// </summary>
        [Serializable]
        public class ReactiveStructBindingObject : ReactiveStructBinding<object> { }

        [Serializable]
        public class ReactiveStructBindingString : ReactiveStructBinding<string> { }

        [Serializable]
        public class ReactiveStructBindingBool : ReactiveStructBinding<bool> { }

        [Serializable]
        public class ReactiveStructBindingFloat : ReactiveStructBinding<float> { }

        /// <summary>
        /// Registered under the name "Value". On click a bool is flipped and a float is toggled; as
        /// a radio button the value is replaced by RadioButtonValue.
        /// </summary>
        public ReactiveStructBindingObject ButtonValue = new ReactiveStructBindingObject();
        public ReactiveStructBindingString Text = new ReactiveStructBindingString();
        public ReactiveStructBindingBool Disable = new ReactiveStructBindingBool();
        public ReactiveStructBindingString Icon = new ReactiveStructBindingString();
        public ReactiveStructBindingFloat Opacity = new ReactiveStructBindingFloat();
        public ReactiveStructBindingFloat TextOpacity = new ReactiveStructBindingFloat();
        /// <summary>
        /// When connected, Selected alone decides the active look and takes precedence over
        /// ButtonValue.
        /// </summary>
        public ReactiveStructBindingBool Selected = new ReactiveStructBindingBool();

        /// <summary>
        /// With UseAsRadioButton, the button is active when the bound value equals RadioButtonValue
        /// converted to that value's type, and a click writes that converted value.
        /// </summary>
        public bool UseAsRadioButton = false;
        public string RadioButtonValue = "";

        private UnityEngine.UI.Button _button;
        public TextMeshProUGUI[] ExtraTextComponents;
        /// <summary>
        /// Set in OnEnable to the first TextMeshProUGUI child, after any legacy Text child has been
        /// converted; SetText and the tinting code write to it.
        /// </summary>
        [HideInInspector]
        public TextMeshProUGUI TextComponent;
        /// <summary>
        /// UpdateAppearance shows one of NormalState and ActiveState and hides the other, and only
        /// the shown one is tinted.
        /// </summary>
        public Image NormalState;
        public Image ActiveState;
        /// <summary>
        /// Only the overlay's alpha is changed: 1 while hover effects apply and 0 otherwise. Its
        /// RGB is kept.
        /// </summary>
        public Graphic HoverOverlay;
        /// <summary>
        /// Shown only while the state is active; OnEnable hides it.
        /// </summary>
        public Graphic ActiveOverlay;

        public bool ChangeTextColor = true;
        /// <summary>
        /// Checkbox style keeps the unselected color on the image even when active, and tints text
        /// from the selection-independent color.
        /// </summary>
        public bool UseCheckBoxStyle = false;
        /// <summary>
        /// Suppresses hover brightening and the hover overlay while the state is active.
        /// </summary>
        public bool DisableHoverForActiveState = false;

        /// <summary>
        /// Invoked first on every click, even when ButtonValue has no connection.
        /// </summary>
        [HideInInspector] public System.Action OnButtonClicked;
        /// <summary>
        /// Multiplies all four channels of the final image color, alpha included. Awake saves its
        /// starting value so that SetColor with recover can restore it.
        /// </summary>
        public float ColorMultiplier = 1.0f;

        /// <summary>
        /// The state image currently shown. OnEnable sets it to null so the next UpdateAppearance
        /// activates its target even if that target is the same image as before.
        /// </summary>
        private Image _currentStateImage;
        /// <summary>
        /// Visual hover flag used for tinting. _unityHovering follows the raw enter and exit events
        /// and is copied into this flag when a press ends.
        /// </summary>
        private bool _hovering = false;
        public bool DarkenHoverStyle = false;

        public bool UseColorScheme = false;

        public bool DisableHaptics = false;
        /// <summary>
        /// Computed once in Start.
        /// </summary>
        private bool _issueHaptics = false;

        /// <summary>
        /// Used only when UseColorScheme is set: OnEnable copies its four colors into _colorCode,
        /// and setColor takes the darken choice from it.
        /// </summary>
        public VRCButtonColorScheme ColorScheme = new VRCButtonColorScheme()
        {
            Disable = new Color32(85, 85, 85, 128),
            SelectedDisable = new Color32(238, 150, 5, 128),
            Normal = new Color32(170, 170, 170, 255),
            DarkenNormalHover = false,
            Selected = new Color32(238, 150, 5, 255),
            DarkenSelectedHover = false 
        };

        /// <summary>
        /// Set by SetColor. Together with UseColorScheme it switches the color lookups from
        /// VRUIColorCode to _colorCode.
        /// </summary>
        private bool _customColor = false;
        /// <summary>
        /// The last color passed to SetColor; a repeat call with the same color is skipped.
        /// </summary>
        private Color _color;

        /// <summary>
        /// Raised at the end of ButtonOnClick, after the bound value is updated. It is not raised
        /// when ButtonValue has no connection or holds null.
        /// </summary>
        public UnityEngine.Events.UnityEvent PostClickCustomEvent;

        /// <summary>
        /// Holds the Inspector value of ColorMultiplier so SetColor with recover can put it back.
        /// </summary>
        private float _originMultiplier;

        /// <summary>
        /// Per-instance copy of the state colors, starting equal to VRUIColorCode; SetColor and the
        /// color scheme rewrite this table.
        /// </summary>
        private Dictionary<string, Color> _colorCode = new Dictionary<string, Color>()
        {
            { "IconSelected", new Color32(238, 150, 5, 255) },
            { "IconUnselected", new Color32(170, 170, 170, 255) },
            { "IconDeactivated", new Color32(85, 85, 85, 128)},
            { "IconDeactivatedSelected", new Color32(238, 150, 5, 128) },
        };

        /// <summary>
        /// Handles one click: it notifies OnButtonClicked, then updates the bound value according
        /// to its runtime type. A value that is neither bool nor float is left unchanged when not
        /// in radio mode, yet PostClickCustomEvent still fires.
        /// </summary>
        public void ButtonOnClick()
        {
            if (OnButtonClicked != null)
            {
                OnButtonClicked();
            }

            if (!ButtonValue.HasReactiveConnection())
            {
                return;
            }

            object val = ButtonValue.Value;

            if (val == null)
            {
                return;
            }

            // The string is converted to the current value's type, so the binding keeps storing
            // the same type.
            if (UseAsRadioButton)
            {
                ButtonValue.Value = UIContext.ChangeTypeNoExp(RadioButtonValue, val.GetType(), "unknown");
            }
            else if (val is bool)
            {
                ButtonValue.Value = !(bool)val;
            }
            else if (val is float)
            {
                // Floats act as on/off around 0.5: 0.7 becomes 0.0, while 0.3 or exactly 0.5
                // becomes 1.0.
                ButtonValue.Value = (float)val > 0.5f ? 0.0f : 1.0f;
            }

            PostClickCustomEvent.Invoke();
        }

        /// <summary>
        /// Decides whether the button shows its active look, using the same rules as a click: true,
        /// or a float above 0.5, counts as on.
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

            object val = ButtonValue.Value;

            if (val == null)
            {
                return false;
            }

            if (UseAsRadioButton)
            {
                // Equals compares against the converted value, so both sides must end up as the
                // same type for a match.
                return val.Equals(UIContext.ChangeTypeNoExp(RadioButtonValue, val.GetType(), ButtonValue.Binding));
            }
            else
            {
                return (val is bool && (bool)val == true) || (val is float && (float)val > 0.5f);
            }
        }

        /// <summary>
        /// Reads only the Disable binding. UpdateAppearance reads the Button's interactable flag
        /// instead, which the Disable listener keeps in step.
        /// </summary>
        private bool IsButtonDisabled()
        {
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
        /// Recomputes the text, the visible state image, the overlays and the colors from the
        /// bindings and pointer flags. Every binding listener and pointer handler calls it, so it
        /// must cope with any optional reference being null.
        /// </summary>
        public void UpdateAppearance()
        {
            if (TextComponent != null && Text.HasReactiveConnection())
            {
                SetText(Text.Value);
            }

            bool stateIsActive = false;
            // With no state binding, NormalState is always shown and the button counts as
            // inactive.
            if (ButtonValue.HasReactiveConnection() || Selected.HasReactiveConnection())
            {
                stateIsActive = StateIsActive();

                Image targetImage = stateIsActive ? ActiveState : NormalState;

                // The images are swapped only when the target changes, hiding the old one before
                // showing the new one.
                if (targetImage != _currentStateImage)
                {
                    if (_currentStateImage != null)
                    {
                        _currentStateImage.gameObject.SetActive(false);
                    }

                    _currentStateImage = targetImage;

                    if (_currentStateImage != null)
                    {
                        _currentStateImage.gameObject.SetActive(true);
                    }
                }
                if (ActiveOverlay)
                {
                    ActiveOverlay.gameObject.SetActive(stateIsActive);
                }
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

            // Without a Button component the button is always tinted as disabled.
            bool disable = _button == null || !_button.interactable;

            bool useCustomColor = _customColor || UseColorScheme;

            Color buttonColor;
            Color colorIgnoreSelection;
            
            if (!disable)
            {
                // When enabled, the selected color applies only if the state is active and
                // checkbox style is off; colorIgnoreSelection is always the unselected color.
                buttonColor = stateIsActive && !UseCheckBoxStyle ? useCustomColor ? _colorCode["IconSelected"] : VRUIColorCode["IconSelected"] : useCustomColor ? _colorCode["IconUnselected"] : VRUIColorCode["IconUnselected"];
                colorIgnoreSelection = useCustomColor ? _colorCode["IconUnselected"] : VRUIColorCode["IconUnselected"];
            }
            else
            {
                colorIgnoreSelection = useCustomColor ? _colorCode["IconDeactivated"] : VRUIColorCode["IconDeactivated"];

                // When disabled, checkbox style always takes the deactivated color, while other
                // styles use the deactivated-selected color if the state is active.
                if (UseCheckBoxStyle)
                {
                    buttonColor = useCustomColor ? _colorCode["IconDeactivated"] : VRUIColorCode["IconDeactivated"];
                }
                else
                {
                    buttonColor = stateIsActive ? useCustomColor ? _colorCode["IconDeactivatedSelected"] : VRUIColorCode["IconDeactivatedSelected"] : useCustomColor ? _colorCode["IconDeactivated"] : VRUIColorCode["IconDeactivated"];
                }
            }

            setColor(buttonColor, colorIgnoreSelection, disable, stateIsActive);
        }

        /// <summary>
        /// Applies the hover, press, overlay, multiplier and opacity adjustments, then writes the
        /// results to the state image, the labels and the Button's ColorBlock. col tints the image;
        /// colorIgnoreSelection is used only for checkbox-style text.
        /// </summary>
        private void setColor(Color col, Color colorIgnoreSelection, bool disabled, bool isStateActive)
        {
            // True when hover effects should show: the pointer is hovering, unless
            // DisableHoverForActiveState suppresses them while the state is active.
            bool hoveringAndStateNotActive = !(DisableHoverForActiveState && isStateActive) && _hovering;

            bool darken = DarkenHoverStyle;
            if (UseColorScheme)
            {
                darken = isStateActive ? ColorScheme.DarkenSelectedHover : ColorScheme.DarkenNormalHover;
            }

            if (!disabled)
            {
                // Darkening scales the distance from white by 1.2 and brightening scales the color
                // by 1.2, so a channel of 0.5 becomes 0.4 or 0.6. Alpha is saved and scaled by 1.2
                // on its own, because both formulas would otherwise change it too.
                if (hoveringAndStateNotActive)
                {
                    float origAlpha = col.a;
                    float origAlpha2 = colorIgnoreSelection.a;
                    col = darken ? Color.white - (Color.white - col) * 1.2f : col * 1.2f;
                    col.a = origAlpha * 1.2f;
                    colorIgnoreSelection = darken ?  colorIgnoreSelection / 2.0f : colorIgnoreSelection * 1.2f;
                    colorIgnoreSelection.a = origAlpha2 * 1.2f;
                }
                // A press applies the same step again, so hover plus press compounds: a 0.5
                // channel brightens to 0.72, or darkens to 0.28.
                if (isButtonDown())
                {
                    float origAlpha = col.a;
                    float origAlpha2 = colorIgnoreSelection.a;
                    col = darken ? Color.white - (Color.white - col) * 1.2f : col * 1.2f;
                    col.a = origAlpha * 1.2f;
                    colorIgnoreSelection = darken ? colorIgnoreSelection / 2.0f : colorIgnoreSelection * 1.2f;
                    colorIgnoreSelection.a = origAlpha2 * 1.2f;
                }
            }

            if (HoverOverlay)
            {
                Color overlayCol = HoverOverlay.color;
                overlayCol.a = hoveringAndStateNotActive ? 1.0f : 0.0f;
                HoverOverlay.color = overlayCol;
            }

            // The multiplier is applied after the hover and press steps, so it scales the whole
            // result including alpha. colorIgnoreSelection gets the multiplier only in the
            // checkbox text branch.
            col *= ColorMultiplier;

            // Opacity scales alpha last; for example, alpha 1.0 with multiplier 1 and opacity 0.5
            // ends at 0.5.
            if (Opacity.HasReactiveConnection())
            {
                col.a *= Opacity.Value;
                colorIgnoreSelection.a *= Opacity.Value;
            }

            if (_currentStateImage != null)
            {
                _currentStateImage.color = col;
            }
            if (TextComponent != null && ChangeTextColor)
            {
                // Checkbox-style text ignores selection and uses the multiplied unselected or
                // deactivated color.
                Color textCol = UseCheckBoxStyle ? (ColorMultiplier * colorIgnoreSelection) : col;

                if (TextOpacity.HasReactiveConnection())
                {
                    textCol.a *= TextOpacity.Value;
                }

                TextComponent.color = textCol;
            }

            // Extra labels copy the main label's color, and only when a main label exists and
            // ChangeTextColor is set.
            foreach (var textExtra in ExtraTextComponents)
            {
                if (TextComponent != null && ChangeTextColor)
                {
                    textExtra.color = TextComponent.color;
                }
            }

            // All four ColorBlock states get the same color, so the Button's own state transitions
            // do not tint differently from the result computed here.
            if (_button != null)
            {
                ColorBlock block = _button.colors;

                block.disabledColor = col;
                block.highlightedColor = col;
                block.normalColor = col;
                block.pressedColor = col;

                _button.colors = block;
            }
        }

        /// <summary>
        /// Registers, once per instance, the binding names other code binds against; the name
        /// "Value" maps to ButtonValue.
        /// </summary>
        private void Awake()
        {
            _originMultiplier = ColorMultiplier;
            RegisterBinding("Value", ButtonValue);
            RegisterBinding("Text", Text);
            RegisterBinding("Disable", Disable);
            RegisterBinding("Icon", Icon);
            RegisterBinding("Opacity", Opacity);
            RegisterBinding("TextOpacity", TextOpacity);
            RegisterBinding("Selected", Selected);
        }

        /// <summary>
        /// Hides every state visual and clears _currentStateImage so the closing UpdateAppearance
        /// starts from a clean state, then subscribes the listeners. TextComponent is looked up
        /// only after any legacy Text child is converted, and appearance is computed last.
        /// </summary>
        private void OnEnable()
        {
            _currentStateImage = null;

            if (ActiveOverlay)
            {
                ActiveOverlay.gameObject.SetActive(false);
            }
            if (ActiveState)
            {
                ActiveState.gameObject.SetActive(false);
            }
            if (NormalState)
            {
                NormalState.gameObject.SetActive(false);
            }
            if (HoverOverlay)
            {
                HoverOverlay.color = new Color(HoverOverlay.color.r, HoverOverlay.color.g, HoverOverlay.color.b, 0.0f);
            }

            if (UseColorScheme)
            {
                // This replaces the whole dictionary, so when the scheme is in use, colors set
                // earlier by SetColor are dropped on each enable.
                _colorCode = new Dictionary<string, Color>()
                {
                    { "IconSelected", ColorScheme.Selected },
                    { "IconUnselected", ColorScheme.Normal },
                    { "IconDeactivated", ColorScheme.Disable},
                    { "IconDeactivatedSelected", ColorScheme.SelectedDisable },
                };
            }

            _button = GetComponent<Button>();

            ButtonValue.StartToListen(x =>
            {
                UpdateAppearance();
            });

            Text.StartToListen(x =>
            {
                UpdateAppearance();
            });

            Disable.StartToListen(x =>
            {
                // Interactable changes only when a Button exists; without one, the Disable value
                // has no effect here.
                if (_button != null)
                {
                    _button.interactable = !Disable.Value;
                    UpdateAppearance();
                }
            });

            Icon.StartToListen(x =>
            {
                // Icon names are looked up under "UI Graphics" in Resources, and both state images
                // get the same sprite. A name that fails to load assigns null.
                Sprite spriteLoaded = Resources.Load<Sprite>("UI Graphics/" + x);

                if (NormalState != null)
                {
                    NormalState.sprite = spriteLoaded;
                }

                if (ActiveState != null)
                {
                    ActiveState.sprite = spriteLoaded;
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

            Text textObj = GetComponentInChildren<Text>(true);
            if (textObj != null)
            {
                Util.ConvertToTextMeshPro(textObj);
            }

            TextComponent = GetComponentInChildren<TextMeshProUGUI>(true);
            UpdateAppearance();
        }

        private void Start()
        {
            // Evaluated once, so later changes to DisableHaptics or to the static hook do not
            // affect a button that has already started.
            _issueHaptics = !DisableHaptics && DoesButtonWantHoverHaptics != null && DoesButtonWantHoverHaptics(transform);
        }

        /// <summary>
        /// Resets the press, hover and drag tracking so a re-enabled button does not start out
        /// pressed or highlighted.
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
            _dragAccum = 0.0f;
            _buttonDown = false;
        }

        /// <summary>
        /// Static hooks shared by all buttons. Either may stay null, in which case no haptics are
        /// sent.
        /// </summary>
        public static Func<Transform, bool> DoesButtonWantHoverHaptics;
        public static Action<PointerEventData> SendHaptics;

        /// <summary>
        /// Vertical pointer movement since the press or drag start; its size is compared with 20 to
        /// decide when the gesture becomes a scroll.
        /// </summary>
        private float _dragAccum = 0.0f;
        /// <summary>
        /// True once the gesture has been handed to a parent scroller; it suppresses the pressed
        /// look and the click on release.
        /// </summary>
        private bool _convertedToContentDrag = false;
        private bool _buttonDown = false;

        public void OnBeginDrag(PointerEventData data)
        {
            _dragAccum = 0.0f;
        }

        private bool isButtonDown()
        {
            return _buttonDown && !_convertedToContentDrag;
        }

        /// <summary>
        /// Looks up the parent scrollers on every drag event, and a ScrollRect wins over an IOSA.
        /// Only vertical movement accumulates: deltas of 8, 7 and 6 reach 21 and convert on the
        /// third event, which begins the scroller's drag and forwards that same event to it.
        /// </summary>
        public void OnDrag(PointerEventData data)
        {
            ScrollRect scroller = GetComponentInParent<ScrollRect>();
            IOSA OSAScroller = GetComponentInParent<IOSA>();
            if(scroller != null)
            {
                if (!_convertedToContentDrag)
                {
                    _dragAccum += data.delta.y;
                    if (Mathf.Abs(_dragAccum) > 20)
                    {
                        scroller.OnBeginDrag(data);
                        _convertedToContentDrag = true;
                        _hovering = false;
                        UpdateAppearance();
                    }
                }

                if (_convertedToContentDrag && scroller != null)
                {
                    scroller.OnDrag(data);
                }
            }
            else if(OSAScroller != null)
            {
                if (!_convertedToContentDrag)
                {
                    _dragAccum += data.delta.y;
                    if (Mathf.Abs(_dragAccum) > 20)
                    {
                        OSAScroller.OnBeginDrag(data);
                        _convertedToContentDrag = true;
                        _hovering = false;
                        UpdateAppearance();
                    }
                }

                if (_convertedToContentDrag && OSAScroller != null)
                {
                    OSAScroller.OnDrag(data);
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button presses; other buttons are ignored here and in OnPointerUp.
            if(eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            _buttonDown = true;
            _dragAccum = 0.0f;
            UpdateAppearance();
        }

        /// <summary>
        /// A release that ends a converted scroll ends the parent scroller's drag instead of
        /// clicking. Otherwise it clicks when the Button is interactable or when there is no
        /// Button. Either way, hover is then restored from the raw enter and exit state that was
        /// tracked while pressed.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            _buttonDown = false;
            if (_convertedToContentDrag)
            {
                _convertedToContentDrag = false;
                ScrollRect scroller = GetComponentInParent<ScrollRect>();
                IOSA OSAScroller = GetComponentInParent<IOSA>();
                if(scroller)
                {
                    scroller.OnEndDrag(eventData);
                    _hovering = _unityHovering;
                }
                else if(OSAScroller != null)
                {
                    OSAScroller.OnEndDrag(eventData);
                    _hovering = _unityHovering;
                }
                
            }
            else if(_button == null || _button.interactable)
            {
                ButtonOnClick();
            }
            _hovering = _unityHovering;
            UpdateAppearance();
        }

        /// <summary>
        /// Raw presence is recorded even while pressed, but visual hover and haptics change only
        /// when the button is neither pressed nor being dragged.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_button == null || !_button.interactable || IsButtonDisabled())
            {
                return;
            }

            _unityHovering = true;

            if (_buttonDown)
            {
                return;
            }

            if (eventData.dragging)
            {
                // If the button is `EventSystem.current.IsPointerOverGameObject()` you can end up with an enter command being sent despite never exiting...

                return;
            }

            _hovering = true;
            UpdateAppearance();

            if(_issueHaptics && SendHaptics != null)
            {
                SendHaptics(eventData);
            }
        }

        /// <summary>
        /// Mirrors OnPointerEnter: raw presence is cleared first, and visual hover is cleared only
        /// when not pressed and not dragging.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_button == null || !_button.interactable || IsButtonDisabled())
            {
                return;
            }

            _unityHovering = false;

            if (_buttonDown)
            {
                return;
            }

            if (eventData.dragging)
            {
                return;
            }

            _hovering = false;
            UpdateAppearance();
        }

        /// <summary>
        /// Raw hover state from the enter and exit events, kept even while visual hover is frozen.
        /// </summary>
        private bool _unityHovering = false;

        /// <summary>
        /// Public entry point for recoloring. With recover it restores the default table, the
        /// multiplier and the hover style. Otherwise it derives four state colors from one base
        /// color, but only when that color differs from the last one. Selected divides RGB by 0.9,
        /// so 0.45 becomes 0.5; deactivated divides by 0.7 and keeps 80% of the alpha, so (0.35,
        /// 0.35, 0.35, 1) becomes (0.5, 0.5, 0.5, 0.8).
        /// </summary>
        public void SetColor(Color color, bool recover = false, bool darkenHover = false)
        {
            if (recover)
            {
                _colorCode["IconSelected"] = VRUIColorCode["IconSelected"];
                _colorCode["IconUnselected"] = VRUIColorCode["IconUnselected"];
                _colorCode["IconDeactivated"] = VRUIColorCode["IconDeactivated"];
                _colorCode["IconDeactivatedSelected"] = VRUIColorCode["IconDeactivatedSelected"];
                // _color is updated even on recover, so a later call with this same color is
                // skipped and the defaults stay in place.
                _color = color;
                _customColor = false;
                DarkenHoverStyle = false;
                ColorMultiplier = _originMultiplier;
                UpdateAppearance();
                return;
            }
            if (_color != color)
            {
                _customColor = true;
                _colorCode["IconSelected"] = new Color(color.r / 0.9f, color.g / 0.9f, color.b / 0.9f, color.a);
                _colorCode["IconUnselected"] = new Color(color.r, color.g, color.b, color.a);
                _colorCode["IconDeactivated"] = new Color(color.r / 0.7f, color.g / 0.7f, color.b / 0.7f, 0.8f * color.a);
                // The deactivated-selected variant divides green by 0.9 and red and blue by 0.7.
                _colorCode["IconDeactivatedSelected"] = new Color(color.r / 0.7f, color.g / 0.9f, color.b / 0.7f, 0.8f * color.a);
                _color = color;
                DarkenHoverStyle = darkenHover;
                UpdateAppearance();
            }
        }
    }
}
