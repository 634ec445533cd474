/*
 * Runs a fading hover highlight on BIM objects hit by a pointer ray, using settings copied in from
 * HoverHandlerManager. Each Hover call fades every tracked object toward full strength if it is
 * among the objects resolved from the current hit, or toward zero if not. It drops objects that
 * have faded out and starts tracking newly hit ones.
 */
using static RenderTools;
using System.Collections.Generic;
using UnityEngine;
using WelmeTor.BIM;

namespace WelmeTor.UnityApp {
[System.Serializable]
public class HoverHandler {
    public float FadeOut;
    public float FadeIn;
    public float MaxOpacity;
    public Material HoverMaterial;
    /// <summary>
    /// Tracked objects with their smoothed strength, created on the first Hover call.
    /// </summary>
    public Dictionary<GameObject, ValueSmoother> HoveredObjects;
    public void Hover(RaycastHit hit) {
        if (HoveredObjects == null) {
            HoveredObjects = new Dictionary<GameObject, ValueSmoother>();
        }
        var forbidden = false;
        List<GameObject> highlightedObjects = null;
        if (hit.collider != null) {
            var layer = LayerMask.LayerToName(hit.collider.gameObject.layer);
            // User-generated content gets no BIM highlight; items that are not comments receive
            // the hover point instead.
            if (layer=="UserGenerateContent" || layer== "WalkableUGC") {
                forbidden = true;
                var ugc = hit.collider.GetComponentInParent<UserGenerateContent>();
                if(ugc!=null&&ugc.Type != UserGenerateContent.UGCType.Comment)
                    ugc.Hover(hit.point);
            }
            if (!forbidden) {
                BIMManager.TryGetGameObjectsFromRayhit(hit, out highlightedObjects);
            }
        }
        var ok = new List<GameObject>(HoveredObjects.Keys);
        foreach (var i in ok) {
            // Faded out: tracking stops and the renderer added for the highlight is removed.
            if (HoveredObjects[i].getLastValue() <= 0) {
                HoveredObjects.Remove(i);
                MonoBehaviour.Destroy(i.GetComponent<MeshRenderer>());
                continue;
            }
            bool isInHighlight = highlightedObjects != null && highlightedObjects.Contains(i);
            // Moves toward 1 or 0 at the FadeIn or FadeOut rate; the result times MaxOpacity
            // becomes _HighlightStrength.
            float highligtleve = HoveredObjects[i].smooth(isInHighlight ? 1 : 0, Time.deltaTime, isInHighlight ? FadeIn : FadeOut, 1, 0.004f);
            var meshRenderer = i.GetComponent<MeshRenderer>();
            if (meshRenderer != null) {
               HoverHandlerManager.UpdateHighlight(meshRenderer.material, hit.point, isInHighlight); 
                meshRenderer.material.SetFloat("_HighlightStrength", highligtleve * MaxOpacity);
                // 0 turns culling off for double-sided rendering, and 2 culls back faces.
                meshRenderer.material.SetFloat("_Cull", WelmeTorRenderControl.GetGlobalInstance().DoubleSided ? 0 : 2);
            }
        }
        ok.Clear();
        if (hit.collider == null) {
            return;
        }
        if (highlightedObjects == null) {
            return;
        }
        foreach (var i in highlightedObjects) {
            if (i.GetComponent<MeshRenderer>() == null) {
                i.AddComponent<MeshRenderer>();
                i.GetComponent<MeshRenderer>().material = HoverMaterial;
            }
            if (!HoveredObjects.ContainsKey(i)) {
                // Starts slightly above zero, so the removal check, which drops values at or below
                // zero, keeps the object while it fades in on later calls.
                var vs = new ValueSmoother(0.5f, 1, 0.004f, 2);
                vs.reset(0.0001f);
                HoveredObjects.Add(i, vs);
                continue;
            }

        }
    }

    public void ClearHoverImmediate() {
        if (HoveredObjects != null && HoveredObjects.Count > 0) {
            foreach (var i in HoveredObjects.Keys) {
                // Destroyed objects compare equal to null in Unity and are skipped.
                if (i == null) continue;
                GameObject.Destroy(i.GetComponent<MeshRenderer>());
            }
            HoveredObjects.Clear();
        }
    }
}
}
