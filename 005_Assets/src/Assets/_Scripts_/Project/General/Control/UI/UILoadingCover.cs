/*
 * Fades a full-screen CanvasGroup in or out with LeanTween and switches a loading animation with
 * it. Showing turns input blocking on as the fade starts. Hiding turns it off only when the fade
 * ends, so clicks stay blocked during the fade-out. Start hides it at once.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.UI
{    [RequireComponent(typeof(CanvasGroup))]
    public class UILoadingCover : MonoBehaviour
    {
        [SerializeField] CanvasGroup cg;
        [SerializeField] GameObject loadAnim;
        void Start()
        {
            Toggle(false, true);
        }

        public void Toggle(bool active, bool instant = false)
        {
            // Cancelling first stops an older fade from finishing after a newer toggle.
            LeanTween.cancel(cg.gameObject);
            var ltDescr = LeanTween.alphaCanvas(cg, active ? 1 : 0, instant?0:.2f);
            if (active)
                ltDescr.setEaseOutExpo()
                    .setOnStart(() => {
                        loadAnim.SetActive(true);
                        cg.interactable = true;
                        cg.blocksRaycasts = true;
                    });
            else
                ltDescr.setEaseInExpo()
                    .setOnComplete(() => {
                        cg.interactable = false;
                        cg.blocksRaycasts = false;
                        loadAnim.SetActive(false);
                    });
        }
    }
}
