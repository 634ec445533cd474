using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnityPlayer.Parts
{
    /// <summary>
    /// 005 UIFromCode: the scene holds a canvas with UIFromCodeTest (which builds its side panel from code) and the
    /// "UI" ReactiveStruct that the panel's controls bind to; the prefabs and icons that UISystem loads by name are
    /// scene assets, so plain placeholders made of the controls that UIFromCode looks up are registered. A second panel
    /// holds an input field bound to a ReactiveProperty. Once the panel is built the part acts as the user, through the
    /// UI's events: clicks "Show Sliders" and the radio button "Number 2", moves "Slider A" to --slider=VALUE and types
    /// --text=TEXT into the input field; it prints the controls and the bound values before and after.
    /// </summary>
    public class UIFromCodePart : IPart
    {
        private float _slider;
        private string _text;
        private readonly ReactiveProperty<string> _name = new ReactiveProperty<string>("");
        private int _actedFrame = -1;

        public string Name => "UIFromCode";

        public void Start(string[] args)
        {
            _slider = float.Parse(Program.Arg(args, "--slider") ?? "0.8", CultureInfo.InvariantCulture);
            _text = Program.Arg(args, "--text") ?? "Ada";
            CreateScene();
        }

        /// <summary>The scene: the placeholders, the "UI" ReactiveStruct, a canvas with UIFromCodeTest.</summary>
        public static void CreateScene()
        {
            RegisterPlaceholders();

            var values = new GameObject("UI (ReactiveStruct)");
            values.SetActive(false);
            var reactiveStruct = values.AddComponent<ReactiveStruct>();
            reactiveStruct.GlobalContextName = "UI";
            foreach (var key in new[] { "TestBool", "TestBool2", "TestBool3" })
                reactiveStruct.StartValues.Add(new ReactiveStruct.ValueUI { Key = key, Value = "false", IsNumber = false });
            reactiveStruct.StartValues.Add(new ReactiveStruct.ValueUI { Key = "TestFloat", Value = "0.25", IsNumber = true });
            values.SetActive(true);

            var canvas = new GameObject("Canvas", typeof(Canvas));
            var test = new GameObject("UIFromCodeTest");
            test.transform.SetParent(canvas.transform, false);
            test.AddComponent<UIFromCodeTest>();
        }

        public bool Update(int frame)
        {
            if (_actedFrame >= 0) return frame > _actedFrame;
            if (Button("Show Sliders") == null) return false;

            var form = UISystem.CreateSidePanel(false);
            form.TextLabel("Name:");
            form.InputField(_name, () => Debug.Log("Submitted " + _name.Value));

            Console.WriteLine("Panel built at frame {0}. Before:", frame);
            Print();
            Console.WriteLine("The user clicks 'Show Sliders' and 'Number 2', moves 'Slider A' to {0}, types '{1}' into the input field.",
                _slider.ToString(CultureInfo.InvariantCulture), _text);
            Click(Button("Show Sliders").TextComponent.gameObject);
            Click(Button("Number 2").TextComponent.gameObject);
            Object.FindObjectsOfType<VRUISliderBinding>().First(s => s.TextComponent.text == "Slider A").Slider.value = _slider;
            var field = Object.FindObjectOfType<VRUIInputFieldBinding>().Inputfield;
            field.ActivateInputField();
            foreach (var c in _text) field.text += c;
            field.DeactivateInputField();
            Console.WriteLine("After:");
            Print();
            _actedFrame = frame;
            return false;
        }

        private static VRUIButtonBinding Button(string text) =>
            Object.FindObjectsOfType<VRUIButtonBinding>().FirstOrDefault(b => b.TextComponent != null && b.TextComponent.text == text);

        /// <summary>A left click as the event system sends it: press, release and click, to the handlers from the target up.</summary>
        public static void Click(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerPress = target };
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
        }

        private void Print()
        {
            foreach (var view in Object.FindObjectsOfType<UIViewBase>())
            {
                switch (view)
                {
                    case VRUIButtonBinding b:
                        Console.WriteLine("  button '{0}'{1}", b.TextComponent?.text, b.ActiveState.gameObject.activeSelf ? " (selected)" : "");
                        break;
                    case VRUISliderBinding s:
                        Console.WriteLine("  slider '{0}' at {1:0.###}", s.TextComponent.text, s.Slider.value);
                        break;
                    case VRUITextBinding t:
                        Console.WriteLine("  text '{0}'", t.TextComponent.text);
                        break;
                    case VRUIInputFieldBinding f:
                        Console.WriteLine("  input field '{0}'", f.Inputfield.text);
                        break;
                }
            }
            Console.WriteLine("  bound values: UI/TestBool={0}, UI/TestFloat={1:0.###}, input={2}",
                ReactiveStruct.GetGlobalValue<bool>("UI", "TestBool"), ReactiveStruct.GetGlobalValue<float>("UI", "TestFloat"), "'" + _name.Value + "'");
        }

        /// <summary>The prefabs that UIContext loads from Resources/UIFromCode and the icons from Resources/UI Graphics:
        /// scene assets, so plain placeholders under an inactive root (as assets, they run no scripts).</summary>
        public static void RegisterPlaceholders()
        {
            var assets = new GameObject("UIFromCode prefabs (placeholders)");
            assets.SetActive(false);
            var font = new Font("LegacyRuntime");

            foreach (var name in new[] { "Button", "IconButton", "IconButtonWithLabel", "ListItemButton", "Checkbox", "CheckboxAsButton", "RadioButton", "RadioButtonAsButton", "TabButton" })
            {
                var root = Prefab(assets, name, 300, 40);
                var normal = Child(root, "Normal").AddComponent<Image>();
                var active = Child(root, "Active").AddComponent<Image>();
                Child(root, "Label").AddComponent<Text>().font = font;
                root.AddComponent<Button>();
                var button = root.AddComponent<VRUIButtonBinding>();
                button.NormalState = normal;
                button.ActiveState = active;
                button.UseCheckBoxStyle = name.StartsWith("Checkbox") || name == "RadioButton";
            }

            var slider = Prefab(assets, "Slider", 300, 50);
            var sliderBinding = slider.AddComponent<VRUISliderBinding>();
            sliderBinding.Slider = Child(slider, "Slider").AddComponent<Slider>();
            sliderBinding.UseScaling = true;
            Child(slider, "Label").AddComponent<TextMeshProUGUI>();

            foreach (var name in new[] { "TextLabel", "TextMultiLine" })
            {
                var text = Prefab(assets, name, 300, 30);
                Child(text, "Text").AddComponent<Text>().font = font;
                text.AddComponent<VRUITextBinding>();
            }

            var input = Prefab(assets, "InputField", 300, 40);
            var inputBinding = input.AddComponent<VRUIInputFieldBinding>();
            inputBinding.Inputfield = Child(input, "Input").AddComponent<TMP_InputField>();
            inputBinding.PlaceholderText = Child(input, "Placeholder").AddComponent<TextMeshProUGUI>();

            foreach (var name in new[] { "Space", "LineDivider", "LineDividerWithoutMargins" })
            {
                var space = Prefab(assets, name, 300, 15);
                if (name != "Space") space.AddComponent<Image>();
            }

            var row = Prefab(assets, "TableRowGroup", 300, 40);
            row.AddComponent<HorizontalLayoutGroup>();

            var scroll = Prefab(assets, "ScrollViewGroup", 300, 400);
            var viewport = Child(scroll, "Viewport");
            var content = Child(viewport, "Content");
            content.AddComponent<VerticalLayoutGroup>();
            content.AddComponent<ContentSizeFitter>();
            scroll.AddComponent<ScrollRect>().content = (RectTransform)content.transform;

            foreach (var icon in new[] { "Navigate_Close", "Navigate_Prev", "Navigate_Next", "Navigate_Menu" })
            {
                var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
                sprite.name = icon;
                Resources.Register("UI Graphics/" + icon, sprite);
            }
        }

        private static GameObject Prefab(GameObject assets, string name, float width, float height)
        {
            var go = Child(assets, name);
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            Resources.Register("UIFromCode/" + name, go);
            return go;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.AddComponent<RectTransform>();
            return go;
        }
    }
}
