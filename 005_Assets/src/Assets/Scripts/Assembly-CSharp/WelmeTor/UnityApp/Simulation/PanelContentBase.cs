/*
 * On Start, after the base start, forces immediate layout rebuilds of the grandparent, the parent
 * and its own RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class PanelContentBase : Battlehub.RTEditor.Views.View
    {
        protected override void Start()
        {
            base.Start();
            // The rebuilds run from the outermost container inward.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.parent as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
    }
}
