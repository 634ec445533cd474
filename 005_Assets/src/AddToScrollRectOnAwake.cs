/*
 * Finds the nearest ScrollRect on this object or a parent and makes this RectTransform its scroll
 * content; if none is found, nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddToScrollRectOnAwake : MonoBehaviour
{


    // Use this for initialization
    void Awake()
    {
        var scrollrect = this.GetComponentInParent<ScrollRect>();
        if (scrollrect)
        {
            scrollrect.content = this.GetComponent<RectTransform>();
        }
    }
}
