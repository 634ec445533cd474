/*
 * Shows the shared tooltip after the pointer has rested on a UI element for a set time. The text
 * switches between a default message and a disabled message. Awake picks where the disable flag
 * and the text come from. By default both are polled every frame from a Selectable's interactable
 * state; if both binding names are set, they come from those bindings. AttachHoverTipTrigger can
 * also supply the streams directly. Pointer enter starts a hover timer. Pointer exit, enable and
 * disable cancel the timer and hide the tooltip. Pointer down hides the tooltip unless the element
 * is disabled.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelmeTor.UnityApp.UI;
using UIFromCode;

public class TooltipHoverTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{ 
#region BINDING
    [Serializable]
    public class ReactiveStructBindingBool : ReactiveStructBinding<bool> {}
    [Serializable]
    public class ReactiveStructBindingString : ReactiveStructBinding<string> {}
    public ReactiveStructBindingBool DisableCheckTargetBinding = new ReactiveStructBindingBool();
    public ReactiveStructBindingString TooltipBinding = new ReactiveStructBindingString();
#endregion
        

    // mirror tool, in mirror mode
    public static readonly string TOOL_DISABLE_MIRROR = @"This tool is disabled in mirror mode";

    // mirror and all tools, when their server is not booting up
    public static readonly string TOOL_NO_AUTHORIZATION = @"This tool is disabled because you were unable to connect to ";

    // presentation
    public static readonly string TOOL_DISABLE_PRESENT = @"This tool is disabled in presentation mode";

    // room and all tools, when room is not booting up
    public static readonly string TOOL_DISABLE_ROOM = @"This tool is disabled in room";
    
    // follow tool, when there is no users
    public static readonly string FOLLOW_DISABLE_NO_USER = @"There is no followable user";
    
    public static readonly string FOLLOW_OTHER_DISABLE = @"There are no other followable users";
    
    
    [SerializeField]
    private Selectable DisableCheckTarget = null;

    [SerializeField]
    private string DefaultTooltip;
    [SerializeField]
    private string DisabledTooltip;

    public ReactiveProperty<bool> DisableStream = null;
    public ReactiveProperty<string> TooltipTextStream = null;

    private IDisposable _sub;

    /// <summary>
    /// Seconds of hover time, counted only while the text is non-empty, before the tooltip spawns.
    /// </summary>
    private static readonly float _THRESHOLD = 0.8f;

    private RectTransform _rect;
    bool isKB;
    public void OnPointerDown(PointerEventData eventData)
    {
        // DisableStream is read without a null check, so it must be set by Awake or by
        // AttachHoverTipTrigger before a click.
        if (!DisableStream.Value)
        {
            GeneralTooltip.HideCurrentToolTip();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        TrySpawnTooltip(eventData.enterEventCamera);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Clear();
    }
    
    
    private void Clear()
    {
        if (_sub != null) _sub.Dispose();
        GeneralTooltip.HideCurrentToolTip();
    }
    
    private void TrySpawnTooltip(Camera eventCamera)
    {
        // Each frame adds deltaTime to a running total. An empty text resets the total to 0. At 60
        // fps the total passes 0.8 after about 48 frames; TakeWhile then completes the stream, and
        // completion spawns the tooltip. Disposing _sub first prevents the spawn.
        _sub = Observable.EveryUpdate()
            .Select(_ => Time.deltaTime)
            .WithLatestFrom(TooltipTextStream, (time, text) => new { time, text })
            .Scan((processed, current) => new { time = string.IsNullOrEmpty(current.text) ? 0f : processed.time + current.time, current.text })
            .TakeWhile(a => a.time < _THRESHOLD)
            .Subscribe(_ => { }, () =>
            {
                GeneralTooltip.SpawnToolTip(
                    GetCurrentPos(eventCamera),
                    TooltipTextStream,
                    this.transform);
            });
    }

    private Vector3 GetCurrentPos(Camera eventCamera)
    {
        Vector3 res;
        // With no event camera, the tooltip uses the mouse screen position shifted 10 right and 20
        // down, because subtracting (-10, 20, 0) adds (10, -20, 0).
        if (eventCamera == null)
        {
            res = Input.mousePosition - new Vector3(-10f, 20f, 0);
        }
        else if (GetComponentInParent<GraphicRaycaster>().eventCamera == eventCamera)
        {
            // For the canvas's own camera, the XR module's world hit point is used if that module
            // is on the EventSystem. Otherwise the element's own position is used.
            if (
                EventSystem.current.GetComponent<XRStandaloneInputModule>() != null)
                res = (XRStandaloneInputModule.Helper_pointerOnUIWorldPosition);
            else
                res = (transform.position);
        }
        else
        {
                res = (transform.position);
        }

        return res;
    }

    private void Awake()
    {
        // The default streams are built only when neither stream was supplied. AddComponent on an
        // active object runs Awake before AttachHoverTipTrigger assigns its streams, so these
        // defaults are then replaced.
        if (DisableStream == null && TooltipTextStream == null)
        {
            // A missing DisableCheckTarget counts as never disabled. DistinctUntilChanged pushes a
            // value only when interactable actually flips.
            DisableStream = Observable.EveryUpdate()
                .Select(_ =>
                    DisableCheckTarget != null &&
                    !DisableCheckTarget.interactable)
                .DistinctUntilChanged()
                .ToReactiveProperty();

            TooltipTextStream = DisableStream
                .Select(a => a ? DisabledTooltip : DefaultTooltip)
                .ToReactiveProperty();
        }

        // Both binding names must be set. When they are, the binding-fed properties replace any
        // streams set earlier.
        if (!string.IsNullOrEmpty(DisableCheckTargetBinding.Binding) &&
            !string.IsNullOrEmpty(TooltipBinding.Binding))
        {
            DisableStream = new ReactiveProperty<bool>();
            DisableCheckTargetBinding.StartToListen(UpdateDisable);
            
            TooltipTextStream = new ReactiveProperty<string>();
            TooltipBinding.StartToListen(UpdateTooltip);
        }

        _rect = GetComponent<RectTransform>();
    }

    private void UpdateDisable(bool value)
    {
        DisableStream.Value = value;
    }

    private void UpdateTooltip(string value)
    {
        TooltipTextStream.Value = value;
    }

    /// <summary>
    /// Clearing on both enable and disable means no pending timer or visible tooltip outlives a
    /// state change.
    /// </summary>
    private void OnEnable()
    {
        Clear();
    }

    private void OnDisable()
    {
        Clear();
    }

    public static void AttachHoverTipTrigger(
        GameObject go, 
        ReactiveProperty<bool> disableStream, 
        ReactiveProperty<string> textStream)
    {
        // A second call on the same object keeps the existing component and only swaps in the new
        // streams, with a warning.
        if (go.GetComponent<TooltipHoverTrigger>())
        {
            Debug.LogWarning("Duplicated hover trigger tooltip", go);
            var tooltipNew = go.GetComponent<TooltipHoverTrigger>();
            tooltipNew.DisableStream = disableStream;
            tooltipNew.TooltipTextStream = textStream;
            return;
        }
        var tooltip = go.AddComponent<TooltipHoverTrigger>();
        tooltip.DisableStream = disableStream;
        tooltip.TooltipTextStream = textStream;
    }
}
