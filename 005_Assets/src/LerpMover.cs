/*
 * Runs eased position and scale animations as coroutines hosted on a single scene instance, so
 * static callers need no MonoBehaviour of their own.
 */
using System;
using System.Collections;
using UnityEngine;
using WelmeTor.UnityApp;
using GlobalData = WelmeTor.UnityApp.GlobalData;


public class LerpMover : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake; Moveto and Scaleto need one LerpMover to have woken first.
    /// </summary>
    private static LerpMover Instance;
    void Awake()
    {
        Instance = this;
    }

    public static void Moveto(Transform thisTransform, Vector3 startPos, Vector3 endPos, float value, Action callback = null)
    {
        Instance.StartCoroutine(Translation(thisTransform, startPos, endPos, value, callback));
    }
    public static IEnumerator Translation(Transform thisTransform, Vector3 startPos, Vector3 endPos, float value, Action callback = null)
    {
        // value is the duration in seconds: for value 0.5, rate is 2 and t reaches 1 after about
        // half a second of frames.
        var rate = 1 / value;
        var t = 0f;
        while (t < 1)
        {
            t += Time.deltaTime * (rate);
            // SmoothStep clamps t, so an overshoot past 1 on the last frame still lands exactly on
            // endPos.
            thisTransform.localPosition = Vector3.Lerp(startPos, endPos, Mathf.SmoothStep(0, 1, t));
            yield return null;
        }

        // The callback runs once, one frame after the final position is set, and only for moves.
        if (callback != null)
        {
            callback();
        }
    }

    public static void Scaleto(Transform thisTransform, Vector3 startSca, Vector3 endSca, float value)
    {
        Instance.StartCoroutine(Scale(thisTransform, startSca, endSca, value));
    }
    public static IEnumerator Scale(Transform thisTransform, Vector3 startSca, Vector3 endSca, float value)
    {
        // Same timing as Translation, applied to localScale, with no completion callback.
        var rate = 1 / value;
        var t = 0f;
        while (t < 1)
        {
            t += Time.deltaTime * (rate);
            thisTransform.localScale = Vector3.Lerp(startSca, endSca, Mathf.SmoothStep(0, 1, t));
            yield return null;
        }
    }

}
