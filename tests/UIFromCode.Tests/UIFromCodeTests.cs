using System;
using System.IO;
using System.Linq;
using UIFromCode;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityPlayer.Parts;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in's scene and UIFromCode's registries are global: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UIFromCodeTests : IDisposable
{
    private static readonly Lazy<bool> Placeholders = new Lazy<bool>(() => { UIFromCodePart.RegisterPlaceholders(); return true; });

    public UIFromCodeTests()
    {
        PlayerLoop.Initialize();
        _ = Placeholders.Value;
    }

    public void Dispose()
    {
        foreach (var root in Object.FindObjectsOfType<Transform>(true).Where(t => t.parent == null && t.name != "UIFromCode prefabs (placeholders)"))
            Object.DestroyImmediate(root.gameObject);
    }

    [Fact]
    public void ThePlayerPartChangesTheBoundValuesThroughThePanelsControls()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        int exit;
        try { exit = UnityPlayer.Program.Main(new[] { "--part=UIFromCode", "--frames=500", "--slider=0.6", "--text=Bo" }); }
        finally { Console.SetOut(console); }
        var text = output.ToString();
        Assert.Equal(0, exit);
        var before = text.Substring(0, text.IndexOf("After:", StringComparison.Ordinal));
        var after = text.Substring(before.Length);
        Assert.Contains("bound values: UI/TestBool=False, UI/TestFloat=0.25, input=''", before);
        Assert.DoesNotContain("slider 'Slider A'", before);
        Assert.Contains("bound values: UI/TestBool=True, UI/TestFloat=0.6, input='Bo'", after);
        Assert.Contains("slider 'Slider A' at 0.6", after);
        Assert.Contains("slider 'Slider with value: 0.6'", after);
        Assert.Contains("button 'Number 2' (selected)", after);
        Assert.Contains("input field 'Bo'", after);
    }

    [Fact]
    public void AControlsEventChangesItsBoundValueAndAChangedValueUpdatesTheControl()
    {
        var ctx = new UIContext(Root());
        var amount = new ReactiveProperty<float>(0.25f);
        var choice = new ReactiveProperty<float>(1f);
        var name = new ReactiveProperty<string>("");
        var slider = (VRUISliderBinding)ctx.Slider("Amount", amount, new Range(-1, 1));
        ctx.RadioButton("One", choice, 1f);
        var two = (VRUIButtonBinding)ctx.RadioButton("Two", choice, 2f);
        var field = ((VRUIInputFieldBinding)ctx.InputField(name)).Inputfield;

        Assert.Equal(0.625f, slider.Slider.value, 3);
        slider.Slider.value = 0.75f;
        Assert.Equal(0.5f, amount.Value, 3);
        amount.Value = -1f;
        Assert.Equal(0f, slider.Slider.value, 3);

        UIFromCodePart.Click(two.TextComponent.gameObject);
        Assert.Equal(2f, choice.Value);
        Assert.True(two.ActiveState.gameObject.activeSelf);
        choice.Value = 1f;
        Assert.False(two.ActiveState.gameObject.activeSelf);

        field.text = "typed";
        Assert.Equal("typed", name.Value);
        name.Value = "set";
        Assert.Equal("set", field.text);
    }

    [Fact]
    public void AFieldDisabledWhileFocusedGivesUpTheFocusAndTakesItAgainWhenEnabled()
    {
        var focuses = new System.Collections.Generic.List<RectTransform>();
        var previous = VRUIInputFieldBinding.UpdateGlobalFocusState;
        VRUIInputFieldBinding.UpdateGlobalFocusState = (rect, on) => { if (on) focuses.Add(rect); else focuses.Remove(rect); };
        try
        {
            var binding = (VRUIInputFieldBinding)new UIContext(Root()).InputField(new ReactiveProperty<string>(""));
            binding.Inputfield.ActivateInputField();
            PlayerLoop.RunFrame();
            Assert.Single(focuses);
            binding.gameObject.SetActive(false);
            Assert.Empty(focuses);
            binding.gameObject.SetActive(true);
            PlayerLoop.RunFrame();
            Assert.Single(focuses);
        }
        finally { VRUIInputFieldBinding.UpdateGlobalFocusState = previous; }
    }

    [Fact]
    public void DisposingAContextUnbindsItsControlsAndItsSubContexts()
    {
        var ctx = new UIContext(Root());
        var amount = new ReactiveProperty<float>(0.5f);
        var shown = new ReactiveProperty<bool>(false);
        var sub = ctx.CreateSubContext().Bind("Active", shown);
        var slider = (VRUISliderBinding)sub.Slider(amount);
        var container = ((IUIView)sub).gameObject;
        shown.Value = true;
        amount.Value = 0.7f;
        Assert.True(container.activeSelf);
        Assert.Equal(0.7f, slider.Slider.value, 3);

        shown.Value = false;
        ctx.Dispose();
        PlayerLoop.RunFrame();
        Assert.True(slider == null && container == null);
        shown.Value = true;
        amount.Value = 0.2f;
        Assert.False(container.activeSelf);
        Assert.Equal(0.7f, slider.Slider.value, 3);
    }

    [Fact]
    public void ASubContextTakesItsParentsOverridesAndKeepsItsOwnToItself()
    {
        var dark = Object.Instantiate(UIContext.GetPrefabByName("Button"));
        dark.name = "DarkButton";
        Resources.Register("UIFromCode/DarkButton", dark);
        dark.SetActive(false);
        var ctx = new UIContext(Root());
        ctx.AddOverride("Dark");
        var sub = ctx.CreateSubContext();
        sub.AddOverride("Light");

        Assert.StartsWith("DarkButton", sub.Button("in sub").gameObject.name);
        Assert.StartsWith("DarkButton", ctx.Button("in parent").gameObject.name);
        Assert.StartsWith("Button", new UIContext(Root()).Button("plain").gameObject.name);
        Assert.Null(UIContext.GetPrefabByName("LightButton", true));
    }

    [Fact]
    public void WatchingAGlobalValueThatIsNotRegisteredGivesNoSubscription()
    {
        Assert.Null(ReactiveStruct.OnChangeGlobalValue<float>("NoSuchStruct", "Amount", x => { }));
    }

    private static GameObject Root()
    {
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var root = new GameObject("Root");
        root.transform.SetParent(canvas.transform, false);
        return root;
    }
}
