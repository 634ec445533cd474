/*
 * Shows or hides a connection-error dialogue to match the hub's failed-to-connect flag, and lets
 * the user dismiss it and let loading continue.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using WelmeTor.UnityApp;
using TMPro;

public class UIHttpClientHubErrorDialogue : MonoBehaviour
{
    [SerializeField]
    private GameObject DialogueBox = null;
    [SerializeField]
    private TextMeshProUGUI dialogue = null;

    private void Start()
    {
        var hub = HttpClientHub.Instance;
        // Hides the box at start unless the hub has already failed.
        if (!hub.RXFailedToConnect.Value)
        {
            DialogueBox.SetActive(false);
        }

        // Reacts only when the flag changes; AddTo disposes the subscription when this object is
        // destroyed.
        hub.RXFailedToConnect
            .DistinctUntilChanged()
            .Subscribe(a =>
            {
                DialogueBox.SetActive(a);
                dialogue.text = "WelmeTor was unable to connect to".Localize() + hub.BackEndID;
            }
            ).AddTo(this);

    }
    public void SkipLoadingPage()
    {
        DialogueBox.SetActive(false);
        // Besides hiding the box, sets the hub's continueIfTrue flag.
        HttpClientHub.Instance.continueIfTrue = true;
    }
}
