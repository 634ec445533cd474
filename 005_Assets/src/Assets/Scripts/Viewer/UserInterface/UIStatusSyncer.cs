/*
 * Binds a bool setting from a named global reactive dictionary to a text component, showing
 * TrueText or FalseText.
 */
using static ReactiveDict;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.Viewer
{
    public class UIStatusSyncer : MonoBehaviour
    {
        public string ContextName;
        public string BindedSetting;

        public bool IsBool;
        public string TrueText;
        public string FalseText;

        public Text BindedText;
        public TMPro.TextMeshProUGUI BindedTextMeshPro;
        public TextMesh BindedTextMesh;
        private SubscriptionContext ctx;

        // Start is called before the first frame update
        void Start()
        {
            // The subscription context is created in Start, so ContextName and BindedSetting must
            // be set before the first frame.
            ctx = ReactiveStruct.GetGlobalDict(ContextName).createSubscriptionContext();

            // When IsBool is false, no subscription is made and the text is never updated.
            if (IsBool)
            {
                ctx.Subscribe<bool>(BindedSetting, x =>
                {
                    var text = x ? TrueText : FalseText;

                    // Only one target is written: the TextMesh first, then the TextMeshPro text,
                    // then the UI Text, which must be assigned if the other two are null.
                    if (BindedTextMesh != null)
                        BindedTextMesh.text = text;
                    else if (BindedTextMeshPro != null)
                        BindedTextMeshPro.text = text;
                    else
                        BindedText.text = text;
                });
            }
        }
    }
}
