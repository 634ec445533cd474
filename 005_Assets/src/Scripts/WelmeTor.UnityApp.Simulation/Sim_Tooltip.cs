/*
 * A UI element shows a hover tooltip: entering the pointer shows it, and leaving it or disabling
 * the component hides it. Awake loads the tooltip prefab from Resources and passes the serialized
 * text through DisplayText, which localizes it when enabled and wraps it into lines of at most 100
 * characters. Start looks up a TooltipLayer in the scene. The first pointer enter instantiates the
 * tooltip, and later ones reuse that instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;


using Battlehub.UIControls.TooltipControl;
namespace WelmeTor.UnityApp.Simulation
{
    public class Sim_Tooltip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler,
        IPointerDownHandler
    {
        [SerializeField] private RectTransform.Edge m_location = RectTransform.Edge.Right;

        [TextArea] [SerializeField] private string m_text = "Tooltip";

        [SerializeField] private bool m_localize = true;

        private TooltipUI m_tooltipPrefab;
        private RectTransform m_parent;
        private RectTransform m_tooltipLayer;
        private TooltipUI m_instance;

        public string DisplayText
        {
            get => m_text;
            set
            {
                // Localization happens before wrapping, so line lengths are measured on the
                // translated text. Setting the text while a tooltip exists updates it in place.
                var text = m_localize ? LocalizationExtensions.Localize(value, null) : value;
                m_text = string.Join(Environment.NewLine, SplitToLines(text, 100));
                if (m_instance != null) m_instance.Text = m_text;
            }
        }


        private void Awake()
        {
            if (m_tooltipPrefab == null)
                m_tooltipPrefab = Resources.Load<TooltipUI>("UIPrefabs/Tooltip/TooltipUI");
            if (m_parent == null) m_parent = GetComponent<RectTransform>();
            // Reassigning the serialized text through the setter localizes and wraps the inspector
            // value before any tooltip is built.
            DisplayText = m_text;
        }

        private void Start()
        {
            if (m_tooltipLayer == null)
            {
                var tooltipLayer = FindObjectOfType<TooltipLayer>();
                // If no TooltipLayer exists, m_tooltipLayer stays null and tooltips remain
                // children of this element.
                if (tooltipLayer != null) m_tooltipLayer = tooltipLayer.RectTransform;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (m_instance != null)
                m_instance.Show();
            else
                CreateTooltip();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (m_instance != null) m_instance.Hide();
        }

        public void Refresh()
        {
            if (m_instance != null)
            {
                // The old instance is destroyed at once, not at frame end, so the replacement can
                // be built in the same call. Nothing is created if no tooltip was shown yet.
                DestroyImmediate(m_instance.gameObject);
                m_instance = null;
                CreateTooltip();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        private void OnDisable()
        {
            if (m_instance != null) m_instance.Hide();
        }

        private void CreateTooltip()
        {
            if (m_tooltipPrefab != null)
            {
                // The tooltip is instantiated under this element first so the edge inset is
                // measured against its rect.
                m_instance = Instantiate(m_tooltipPrefab, m_parent);
                m_instance.Text = m_text;
                // An inset of -3 places the tooltip 3 units outside the chosen edge, with a size
                // of 0 along that axis.
                m_instance.RectTransform.SetInsetAndSizeFromParentEdge(m_location, -3f, 0f);
                if (m_tooltipLayer != null)
                    m_instance.transform.SetParent(m_tooltipLayer, true);
                m_instance.Show();
            }
        }

        private static IEnumerable<string> SplitToLines(string text, int maximumLineLength)
        {
            // The appended empty token makes the loop run once after the real last word, so that
            // word also gets length-checked.
            var words = text.Split(new[] { ' ' }, StringSplitOptions.None).Concat(new[] { "" }).ToList();
            return words.Skip(1).Aggregate(words.Take(1).ToList(),
                (a, w) =>
                {
                    var last = a.Last();
                    // An over-long line is cut into chunks. A 250-character word with a limit of
                    // 100 becomes lines of 100, 100 and 50.
                    while (last.Length > maximumLineLength)
                    {
                        a[a.Count() - 1] = last.Substring(0, maximumLineLength);
                        last = last.Substring(maximumLineLength);
                        a.Add(last);
                    }

                    var test = last + " " + w;
                    if (test.Length > maximumLineLength)
                    {
                        a.Add(w);
                    }
                    else
                    {
                        a[a.Count() - 1] = test;
                    }

                    return a;
                });
        }
    }
}
