/*
 * Spawns a world-space tooltip from a prefab under a transform: a panel whose text follows a
 * string stream, and a leader line drawn as a chain of offsets. The tooltip is shown or hidden by
 * a bool stream. Both subscriptions are bound to the tooltip's GameObject, so destroying it ends
 * them.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace WelmeTor.Viewer
{
    public class SpatialToolTip : MonoBehaviour
    {
        public static GameObject Prefab;
        public Transform AttachingTransform;
        public Vector3 OffestFromTransform;
        public Text DisplayText;
        public RectTransform PanelHolder;
        public RectTransform TextPanel;
        public LineRenderer Line;
        /// <summary>
        /// Current subscriptions, kept so that a later Assign call can dispose the old one before
        /// replacing it.
        /// </summary>
        IDisposable _stringSub, _visSub;

        public void AssignStringHook(IObservable<string> stringHook)
        {
            if (_stringSub != null)
                _stringSub.Dispose();

            _stringSub = stringHook.Subscribe(a =>
            {
                DisplayText.text = a;
                // The layout is rebuilt at once so the panel resizes to the new text in the same
                // frame rather than on the next layout pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate(TextPanel);
            }).AddTo(gameObject);
        }

        public void AssignVisibilityHook(IObservable<bool> visHook)
        {
            if (_visSub != null)
                _visSub.Dispose();

            // Repeated equal values are dropped, so SetActive runs only when visibility actually
            // changes.
            _visSub = visHook.DistinctUntilChanged().Subscribe(a =>
            {
                gameObject.SetActive(a);
            }).AddTo(gameObject);
        }

        public static SpatialToolTip SpawnToolTip(
            Transform attachingTransform, Vector3 offsetFromTransform, Vector3 extension, Vector2 textPanelPivot,
            IObservable<string> stringHook, IObservable<bool> visibilityHook)
        {
            return SpawnToolTip(attachingTransform, offsetFromTransform, new[] { extension }, textPanelPivot, stringHook, visibilityHook);
        }

        public static SpatialToolTip SpawnToolTip(
            Transform attachingTransform, Vector3 offsetFromTransform, Vector3[] extension, Vector2 textPanelPivot,
            IObservable<string> stringHook, IObservable<bool> visibilityHook)
        {
            // The prefab is loaded from Resources once and cached in the static field; if it is
            // missing, the method logs the problem and returns null.
            if (!Prefab)
            {
                Prefab = (GameObject)Resources.Load("SpatialToolTip");

                if (!Prefab)
                {
                    Debug.Log("Spatial Tool Tip prefab not found");
                    return null;
                }
            }

            var go = Instantiate(Prefab);
            // Passing false keeps the prefab's local transform, so the offsets below are relative
            // to the attaching transform.
            go.transform.SetParent(attachingTransform, false);

            var tooltip = go.GetComponent<SpatialToolTip>();
            tooltip.AttachingTransform = attachingTransform;
            tooltip.OffestFromTransform = offsetFromTransform;
            tooltip.PanelHolder.pivot = textPanelPivot;
            tooltip.TextPanel.pivot = textPanelPivot;
            // Anchoring the text panel at its own pivot makes the panel grow away from that corner
            // as the text changes size.
            tooltip.TextPanel.anchorMax = textPanelPivot;
            tooltip.TextPanel.anchorMin = textPanelPivot;

            // Attempting to do a simple cumulative sum
            var positions = new Vector3[extension.Length + 1];
            positions[0] = Vector3.zero;

            for (int i = 0; i < extension.Length; i++)
            {
                positions[i + 1] = positions[i] + extension[i];
            }
            tooltip.PanelHolder.localPosition = offsetFromTransform + positions[positions.Length-1];

            tooltip.Line.positionCount = 1 + extension.Length;

            // Every line point is shifted by the same offset, so the line starts at the offset and
            // ends where the panel is placed.
            tooltip.Line.SetPositions(positions.Select(x => x + offsetFromTransform).ToArray());

            // The streams are subscribed here directly and the results stored in the fields, so a
            // later Assign call can still replace them.
            tooltip._stringSub = stringHook.Subscribe(a =>
            {
                tooltip.DisplayText.text = a;
                LayoutRebuilder.ForceRebuildLayoutImmediate(tooltip.TextPanel);
            }).AddTo(go);

            tooltip._visSub = visibilityHook.DistinctUntilChanged().Subscribe(a =>
            {
                go.SetActive(a);
            }).AddTo(go);

            return tooltip;
        }
    }
}
