/*
 * Marks materials by setting the shader float "rtmask" to 1 and the int "_useAlpha" to 1 or 0 from
 * useAlpha. Start does this once for this object's Renderer materials, its CanvasRenderer or
 * Renderer material, and, if enabled, every child with a Renderer. Update repeats it each frame
 * for the CanvasRenderer material when IsUi is set.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class CTAA_EXCLUDE : MonoBehaviour
{
    /// <summary>
    /// Written to every touched material as the integer 1 when true and 0 when false.
    /// </summary>
    public bool useAlpha;
    Material[] rendererMaterials;
    public bool m_IncludeChildren = false;
    /// <summary>
    /// When true, the UI material is set again every frame, so a material the CanvasRenderer swaps
    /// in later still gets the values.
    /// </summary>
    public bool IsUi = false;

    void Update()
    {
        if (IsUi == true)
        {
            Material AllCanvasRendererMaterial = null;
            if (GetComponent<CanvasRenderer>() != null)
            {
                AllCanvasRendererMaterial = GetComponent<CanvasRenderer>().GetMaterial();
            }
            if (AllCanvasRendererMaterial != null)
            {
                AllCanvasRendererMaterial.SetFloat("rtmask", 1f);
                AllCanvasRendererMaterial.SetInt("_useAlpha", (useAlpha ? 1 : 0));
            }
        }

    }

    void Start()
    {
        Material BeforeAllMaterial = null;
        if (GetComponent<Renderer>() != null)
        {
            // Reading Renderer.materials gives this renderer its own material instances, so the
            // values do not change other objects that share the asset.
            rendererMaterials = GetComponent<Renderer>().materials;
            if (rendererMaterials.Length != 0)
            {
                foreach (Material mat in rendererMaterials)
                {
                    mat.SetFloat("rtmask", 1f);
                    mat.SetInt("_useAlpha", (useAlpha ? 1 : 0));
                }
            }
        }

        // A CanvasRenderer takes priority over a Renderer. Renderer.material is the first entry of
        // the array already set above, so that branch repeats its values.
        if (GetComponent<CanvasRenderer>() != null)
        {
            BeforeAllMaterial = GetComponent<CanvasRenderer>().GetMaterial();
        }
        else if (GetComponent<Renderer>() != null)
        {
            BeforeAllMaterial = GetComponent<Renderer>().material;
        }
        if (BeforeAllMaterial != null)
        {
            BeforeAllMaterial.SetFloat("rtmask", 1f);
            BeforeAllMaterial.SetInt("_useAlpha", (useAlpha ? 1 : 0));
        }
        if (m_IncludeChildren == true)
        {
            // The result includes this object's own Transform, so the root's materials are set a
            // second time.
            Transform[] allChildren = gameObject.GetComponentsInChildren<Transform>();
            for (int i = 0; i < allChildren.Length; i++)
            {
                Transform child = allChildren[i];
                if (child.gameObject.GetComponent<Renderer>() != null)
                {
                    rendererMaterials = child.gameObject.GetComponent<Renderer>().materials;
                    if (rendererMaterials.Length != 0)
                    {
                        foreach (Material mat in rendererMaterials)
                        {
                            mat.SetFloat("rtmask", 1f);
                            mat.SetInt("_useAlpha", (useAlpha ? 1 : 0));
                        }
                    }

                    Material childAllMaterial;
                    // Only children that have a Renderer reach this point.
                    if (child.gameObject.GetComponent<CanvasRenderer>() != null)
                    {
                        childAllMaterial = child.gameObject.GetComponent<CanvasRenderer>().GetMaterial();
                    }
                    else
                    {
                        childAllMaterial = child.gameObject.GetComponent<Renderer>().material;
                    }

                    if (childAllMaterial != null)
                    {
                        childAllMaterial.SetFloat("rtmask", 1f);
                        childAllMaterial.SetInt("_useAlpha", (useAlpha ? 1 : 0));
                    }
                }
            }
        }
    }
}
