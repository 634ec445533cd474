/*
 * Refreshes a range editor from its bound member every frame by calling Reload after the base
 * update, provided a member, a target and a live Unity object are present.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RTEditorRangeEditor = Battlehub.RTEditor.RangeEditor;
using System;

namespace WelmeTor.UnityApp.Simulation
{
    public class RangeEditorQuick : RTEditorRangeEditor
    {
        protected override void Update()
        {
            base.Update();

            if (MemberInfo == null)
            {
                return;
            }

            if (Target == null)
            {
                return;
            }

            // The cast is needed because Unity's overloaded equality reports a destroyed object as
            // null even though the reference itself is not null.
            if (Target is UnityEngine.Object && ((UnityEngine.Object)Target) == null)
            {
                return;
            }

            Reload(false);

            return;
        }
    }
}
