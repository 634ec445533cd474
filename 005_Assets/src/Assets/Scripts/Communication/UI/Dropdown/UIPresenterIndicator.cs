/*
 * Wires a presentation prompt's Join and Later buttons to UIPresenterController. When a Later
 * button exists, it also registers the prompt with VRUIDropdownManager as a keyboard layer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace WelmeTor.UnityApp.UI {
public class UIPresenterIndicator : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI NotificationMessageText;
    [SerializeField] Button JoinButton;

    [SerializeField] bool _invitation;

    [SerializeField] Button LaterButton;
    // Start is called before the first frame update
    void Start()
    {
        // Relies on UIPresenterController.Instance being set first; the controller assigns it
        // before instantiating the notification prefab.
        JoinButton.onClick.AddListener(UIPresenterController.Instance.JoinPresentation);
        // Invitation prompts also close themselves and clear the dropdown stack after joining.
        if (_invitation) {
            JoinButton.onClick.AddListener(UIPresenterController.Instance.CloseInvitation);
            JoinButton.onClick.AddListener(VRUIDropdownManager.ClearAllStackKBDropDownInfo);
        }
        if(LaterButton != null) {
            // Dismissing the layer closes the invitation, and the Later entry's callback shows the
            // smaller notification instead.
            VRUIDropdownManager.NewKBLayerObj(gameObject, UIPresenterController.Instance.CloseInvitation);
            VRUIDropdownManager.AddKBLayerObj(LaterButton.gameObject, UIPresenterController.Instance.ActivateNotification);
            VRUIDropdownManager.AddKBLayerObj(JoinButton.gameObject);
            LaterButton.onClick.AddListener(UIPresenterController.Instance.CloseInvitation);
            LaterButton.onClick.AddListener(UIPresenterController.Instance.ActivateNotification);
        }
    }

    public void ChangeNotification(string message)
    {
        NotificationMessageText.text = message;
    }
}
}
