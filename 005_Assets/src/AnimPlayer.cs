/*
 * Sets the Animator's "On" bool, switching it to true as soon as the object wakes.
 */
using UnityEngine;

public class AnimPlayer : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        PlayAnimation(true);
    }
    public void PlayAnimation(bool show)
    {
        GetComponent<Animator>().SetBool("On", show);
    }

}
