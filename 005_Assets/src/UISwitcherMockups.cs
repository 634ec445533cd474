/*
 * Cycles four mockup UI objects through five layouts with the P key, activating only the set of
 * objects that belongs to the chosen layout.
 */
using UnityEngine;

public class UISwitcherMockups : MonoBehaviour
{

    public GameObject midOnly;
    public GameObject midOnly2;
    public GameObject mid;
    public GameObject mid2;

    /// <summary>
    /// NIL is value 0 and is never selected by the cycle; it exists only as the default value of
    /// prevui.
    /// </summary>
    enum uimodes
    {
        NIL,
        none,
        midoneeye,
        midtwoeye,
        sideoneeye,
        sidetwoeye,

    }
    uimodes currentui = uimodes.none;
    /// <summary>
    /// Defaults to NIL, so on the first Update it differs from none and the none layout is applied,
    /// hiding all four objects.
    /// </summary>
    uimodes prevui;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.P))
        {
            // Order is none, midoneeye, midtwoeye, sideoneeye, sidetwoeye, then back to none;
            // adding a mode after sidetwoeye needs this wrap check moved.
            if(currentui == uimodes.sidetwoeye)
            {
                currentui = uimodes.none;
            }
            else
            {
                // Relies on the enum values being consecutive.
                currentui = currentui + 1;
            }
        }

        // Objects are toggled only on a mode change, not every frame, so changes made to them
        // elsewhere hold until the next P press.
        if(prevui != currentui)
        {
            switch (currentui)
            {
                // Each case sets all four objects explicitly, so no earlier layout leaves anything
                // active.
                case uimodes.none:
                    midOnly.SetActive(false);
                    midOnly2.SetActive(false);
                    mid.SetActive(false);
                    mid2.SetActive(false);
                    break;
                case uimodes.midoneeye:
                    midOnly.SetActive(true);
                    midOnly2.SetActive(false);
                    mid.SetActive(false);
                    mid2.SetActive(false);
                    break;
                case uimodes.midtwoeye:
                    midOnly.SetActive(true);
                    midOnly2.SetActive(true);
                    mid.SetActive(false);
                    mid2.SetActive(false);
                    break;
                case uimodes.sideoneeye:
                    midOnly.SetActive(false);
                    midOnly2.SetActive(false);
                    mid.SetActive(true);
                    mid2.SetActive(false);
                    break;
                case uimodes.sidetwoeye:
                    midOnly.SetActive(false);
                    midOnly2.SetActive(false);
                    mid.SetActive(true);
                    mid2.SetActive(true);
                    break;
                default:
                    break;
            }

            prevui = currentui;
        }

    }
}
