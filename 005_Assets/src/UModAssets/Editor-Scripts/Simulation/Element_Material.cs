/*
 * Unity UI element with a preview image and a label; its helper grows a float tween's end value as
 * items are added to a layout.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace WelmeTor.UnityApp.Simulation
{
    public class Element_Material : MonoBehaviour
    {
        public RawImage preview;
        private DOTweenAnimation slideTween;
        private VerticalLayoutGroup layoutGroup;
        public TextMeshProUGUI label;
        private void AddItemHeight(RectTransform item)
        {
            // Each call adds the item's height plus the spacing: spacing 10 and height 40 add 50.
            slideTween.endValueFloat += layoutGroup.spacing + item.rect.height;

        }
        public void Setup(Material material)
        {
        }
    }

}
