/*
 * Holds the hover settings set in the inspector, hands out HoverHandler objects built from them,
 * and moves the highlight point in a hover material.
 */
using static RenderTools;
using UnityEngine;

namespace WelmeTor.UnityApp {
public class HoverHandlerManager : MonoBehaviour
{
    public static HoverHandlerManager Instance;
    [Header("Hover effect parameters")]
    public float FadeOut;
    public float FadeIn;
    public float MaxOpacity;
    public Material HoverMaterial;
    void Awake()
    {
        if (Instance != null)
        {
            Debug.LogWarning("[VRC Hover hanlder] Duplicated instance found");
            // A duplicate destroys its whole GameObject.
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public HoverHandler GetHoverHandler() {
        // Each call returns a new handler with its own tracked-object state.
        return new HoverHandler {
            FadeIn=FadeIn,
            FadeOut=FadeOut,
            MaxOpacity=MaxOpacity,
            HoverMaterial = HoverMaterial
        };
    }

    public static void UpdateHighlight(Material material, Vector3 rayposition, bool activeObject) {
        bool highLight_c = activeObject;
        if (!highLight_c) {
            Vector4 highlightPosition = material.GetVector("_HighlightPosition");
            // The point follows the ray only when the object is active or the ray lands within 0.3
            // units of the current point: with the point at (0,0,0), a ray at (0.2,0,0) moves it
            // and one at (0.5,0,0) does not.
            highLight_c = (rayposition - new Vector3(highlightPosition.x, highlightPosition.y, highlightPosition.z)).magnitude < 0.3f;
        }
        if (highLight_c) {
            material.SetVector("_HighlightPosition", new Vector4(rayposition.x, rayposition.y, rayposition.z, 0));
        }
        // Size is 0.05 in the welcome room and 0.5 otherwise, including when there is no local
        // user.
        material.SetFloat("_HighlightSize", User.LocalInstance==null?0.5f : User.LocalInstance.InWelcomeRoom ? 0.05f : 0.5f);
    }
}
}
