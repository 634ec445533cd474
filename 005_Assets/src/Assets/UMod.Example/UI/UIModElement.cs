/*
 * Holds one list entry's name, version and path labels, and forwards its click to whoever
 * subscribed to OnClicked, passing itself. ModName is read back from the name label, so that text
 * also serves as the entry's key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.CompilerServices;

namespace UMod.Example
{
    public class UIModElement : MonoBehaviour
    {
        public Action<UIModElement> OnClicked;

        public Text nameText;
        public Text versionText;
        public Text pathText;
        /// <summary>
        /// With no subscriber the click does nothing.
        /// </summary>
        public void OnElementClicked() {
        if (OnClicked != null)
        {
        OnClicked(this);
        }
        }

        public string ModName
        {
            get
            {
                // Whatever text the label holds is what the browser uses to find the mod.
                return this.nameText.text;
            }
            set
            {
                this.nameText.text = value;
            }
        }

        public string VersionDisplay
        {
            set
            {
                this.versionText.text = value;
            }
        }

        public string PathDisplay
        {
            set
            {
                this.pathText.text = value;
            }
        }
    }
}
