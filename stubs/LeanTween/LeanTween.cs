// Stand-in for LeanTween: starts tweens and runs them on the player loop (one step per frame, by the frame's time);
// cancel stops the tweens of a GameObject.
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    private static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
    private static bool s_Hooked;

    private static LTDescr Add(GameObject target, float time, System.Action<float> apply)
    {
        var tween = new LTDescr { Target = target, Time = time, Apply = apply };
        s_Tweens.Add(tween);
        if (!s_Hooked)
        {
            s_Hooked = true;
            PlayerLoop.Updated += () =>
            {
                foreach (var t in s_Tweens.ToArray()) if (s_Tweens.Contains(t) && t.Step(UnityEngine.Time.deltaTime)) s_Tweens.Remove(t);
            };
        }
        return tween;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.position;
        return Add(gameObject, time, t => { if (gameObject != null) gameObject.transform.position = Vector3.LerpUnclamped(from, to, t); });
    }

    // A RectTransform moves by its anchored position.
    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        var from = rectTransform.anchoredPosition3D;
        return Add(rectTransform.gameObject, time, t => { if (rectTransform != null) rectTransform.anchoredPosition3D = Vector3.LerpUnclamped(from, to, t); });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.localScale;
        return Add(gameObject, time, t => { if (gameObject != null) gameObject.transform.localScale = Vector3.LerpUnclamped(from, to, t); });
    }

    public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time) => scale(rectTransform.gameObject, to, time);

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        var from = canvasGroup.alpha;
        return Add(canvasGroup.gameObject, time, t => { if (canvasGroup != null) canvasGroup.alpha = Mathf.LerpUnclamped(from, to, t); });
    }

    // Stops the tweens of a GameObject where they are, without their completion.
    public static void cancel(GameObject gameObject) => s_Tweens.RemoveAll(t => t.Target == gameObject);
}
