/*
 * Shows one shared tooltip at a time, driven by observable position and text streams. SpawnToolTip
 * loads the prefab from Resources once and reuses the single instance held in static state. It
 * reparents that instance under the caller's root canvas and replaces the instance's earlier
 * subscriptions. Text values toggle the tooltip's visibility and content. Position values move it,
 * and AdjustScreenPos then pulls it back inside the canvas. HideCurrentToolTip deactivates the
 * tooltip and drops its subscriptions.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelmeTor;
using WelmeTor.UnityApp;
using WelmeTor.UnityApp.UI;

public class GeneralTooltip : MonoBehaviour
{
    /// <summary>
    /// Cached after the first Resources lookup. A failed lookup stays null, so the load is retried
    /// on the next call.
    /// </summary>
    private static GameObject ToolTipPrefab;
    public bool IgnorePosUpdate = false;

    public Text DisplayText;
    public RectTransform RefRect;

    /// <summary>
    /// Static and shared by all callers, so a new spawn always takes over the one tooltip object.
    /// </summary>
    private static GameObject CurrentToolTip = null;
    private static Canvas CurrentParentCanvas = null;

    private IDisposable posSub;
    private IDisposable textSub;

    private static GameObject GetDefaultPrefab()
    {
        if (ToolTipPrefab == null)
        {
            ToolTipPrefab = Resources.Load<GameObject>("GeneralTooltip");
            if (!ToolTipPrefab)
                Debug.Log("General Tool Tip prefab not found");
        }
        return ToolTipPrefab;
    }

    public static void SpawnToolTip(Vector3 pos, string text, Transform parent)
    {

        SpawnToolTip(
            new ReactiveProperty<Vector3>(pos), 
            new ReactiveProperty<string>(text),
            parent);
    }
    
    public static void SpawnToolTip(Vector3 pos, IObservable<string> textStream, Transform parent)
    {

        SpawnToolTip(
            new ReactiveProperty<Vector3>(pos), 
            textStream,
            parent);
    }

    public static void SpawnToolTip(
        IObservable<Vector3> posStream, 
        IObservable<string> textStream, 
        Transform parent)
    { 
        // Hiding first disposes the old streams while the tooltip is still active. The disposals
        // below cover a tooltip that was already inactive.
        HideCurrentToolTip();
        GameObject tooltip;
        if (CurrentToolTip != null)
        {
            tooltip = CurrentToolTip;
        }
        else
        {
            var prefab = GetDefaultPrefab();
            if (prefab == null) return;
            tooltip = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            CurrentToolTip = tooltip;
        }
           
        
        // The tooltip stays hidden until the text stream delivers a non-empty value.
        tooltip.SetActive(false);
        var rect = tooltip.GetComponent<RectTransform>();
        var tip = tooltip.GetComponent<GeneralTooltip>();
        
        if (tip.posSub != null)
            tip.posSub.Dispose();
        
        if (tip.textSub != null)
            tip.textSub.Dispose();
        
        // The parent must have a Canvas above it, or rootCanvas is read from null and throws. The
        // tooltip goes under the outermost canvas.
        CurrentParentCanvas = parent.GetComponentInParent<Canvas>().rootCanvas;
        rect.SetParent(CurrentParentCanvas.transform, false);

        // A null or empty text hides the tooltip, and repeated identical texts are skipped. AddTo
        // ends the subscription when the tooltip object is destroyed.
        tip.textSub = textStream
            .DistinctUntilChanged()
            .Subscribe(text =>
            {
                tooltip.SetActive(!string.IsNullOrEmpty(text));
                tip.DisplayText.text = text;
            }).AddTo(tooltip);


        // IgnorePosUpdate is checked for each value, so setting it freezes the tooltip where it is
        // without unsubscribing.
        tip.posSub = posStream
            .Where(_ => !tip.IgnorePosUpdate)
            .Subscribe(pos =>
            {
                rect.transform.position = pos;
                tip.AdjustScreenPos();
            }).AddTo(tooltip);

        CurrentToolTip = tooltip;
    }
    
    private void AdjustScreenPos()
    {
        // Forces the layout first, so the size read below matches the new text.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        RefRect.ForceUpdateRectTransforms();
        var canvasRectTrans = CurrentParentCanvas.GetComponent<RectTransform>();
        var rectTrans = GetComponent<RectTransform>();
        var offset = (rectTrans.pivot - canvasRectTrans.pivot);
        var realOffset = Vector3.Scale(canvasRectTrans.sizeDelta, offset);
        var localPos = rectTrans.localPosition - realOffset;
        // Despite the names, x holds the vertical overflow and y the horizontal one, both worked
        // out against the canvas size in local units.
        var x = localPos.y + canvasRectTrans.sizeDelta.y + RefRect.localPosition.y - RefRect.anchoredPosition.y - RefRect.sizeDelta.y;

        var y = localPos.x + RefRect.localPosition.x + RefRect.anchoredPosition.x + RefRect.sizeDelta.x - canvasRectTrans.sizeDelta.x;

        // Only overflow in one direction per axis is corrected. If y is 30, the tooltip shifts 30
        // left; if x is -15, it shifts 15 up. Other values leave it in place.
        var off = new Vector3(y > 0 ? y :0f, x < 0 ? x : 0f, 0f);
        
        GetComponent<RectTransform>().transform.localPosition -= off;
    }

    public static void HideCurrentToolTip()
    {
        // An inactive tooltip is left alone here; SpawnToolTip disposes its subscriptions anyway.
        if (CurrentToolTip != null && 
            CurrentToolTip.activeSelf)
        {
            CurrentToolTip.SetActive(false);
            var tip = CurrentToolTip.GetComponent<GeneralTooltip>();
            
            if (tip.posSub != null)
                tip.posSub.Dispose();
        
            if (tip.textSub != null)
                tip.textSub.Dispose();
        }
    }
}
