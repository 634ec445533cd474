using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class UIMaterialApplier : MonoBehaviour {

    [SerializeField]
    private Material OnTopAlwaysMat;


    //Method works all around the xrui and changes the materials to one set in the editor
    //Key thing to note when called it will not recall on new subcategory

    //So Either call it at the end of your model task manager or in Update, 
    //better be safe then sorry

    public void ReplaceMaterials()
    {
        ReplaceMatInChildrenLooped(this.transform);
    }


    void Update()
    {


    }

    /// <summary>
    /// Walks all descendants but never this transform itself. Only Image and TextMeshPro components
    /// are changed. Children created later keep their own material until this runs again.
    /// </summary>
    void ReplaceMatInChildrenLooped(Transform trans)
    {
        foreach (Transform child in trans)
        {
            {
                if (child.GetComponent<Image>() != null)
                {
                    child.GetComponent<Image>().material = OnTopAlwaysMat;
                }
                if (child.GetComponent<TextMeshPro>() != null)
                {
                    child.GetComponent<TextMeshPro>().material = OnTopAlwaysMat;
                }
                if (child.childCount > 0)
                {
                    ReplaceMatInChildrenLooped(child);
                }
            }
        }
    }
}
