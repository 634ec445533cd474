// Stand-in for UnityEngine.UI.Selectable: a control that can be interacted with and selected.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        public override bool IsActive() => base.IsActive() && interactable;

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
    }
}
