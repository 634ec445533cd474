// Stand-in for UnityEngine.UI.Graphic: a UI element drawn in a color (no drawing here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => (RectTransform)transform;
        public virtual Material material { get; set; }
        public Canvas canvas => GetComponentInParent<Canvas>();
        // Fades the alpha at once (no tweening frames here).
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = color;
            c.a = alpha;
            color = c;
        }
    }
}
