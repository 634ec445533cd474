/*
 * Shows a trial banner with the remaining license days when the app is not standalone and
 * TrialDays holds a positive integer, and makes its button open a purchase page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.UI
{
    public class UITrialBannerController : MonoBehaviour
    {
        [SerializeField] private Text _displayText;
        [SerializeField] private Button _clickButton;
        [SerializeField] private RectTransform _bannerObject; // Get the Banner Object So that It can also disable

        // Start is called before the first frame update
        void Start()
        {
            // Without a banner object, the component removes itself and does nothing else.
            if (_bannerObject == null)
            {
                DestroyImmediate(this);
                return;
            }
            // For TrialDays "3", the text joins the localized prefix, " <b>3</b> ", "day(s)." and
            // the purchase prompt. "0", empty or non-numeric values hide the banner and skip the
            // click listener.
            if (!GlobalData.Options.IsStandalone && !string.IsNullOrEmpty(GlobalData.Options.TrialDays) && int.TryParse(GlobalData.Options.TrialDays, out int a) && a > 0)
            {
                _bannerObject.gameObject.SetActive(true);
                _displayText.text = StringExtensions.Localize("Your license will expire in") + $" <b>{a}</b> " + StringExtensions.Localize("day(s).") + StringExtensions.Localize(" Click here to purchase.");
            }
            else
            {
                _bannerObject.gameObject.SetActive(false);
                return;
            }


            if (_clickButton != null)
            {
                _clickButton.onClick.AddListener(() =>
                {
                    Application.OpenURL("https://vendor.example/purchase/");
                });
            }

        }


    }
}
