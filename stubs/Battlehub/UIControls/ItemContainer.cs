// Stand-in for Battlehub's ItemContainer: the UI object that shows one item of a list or tree, and whether it is selected.
using UnityEngine;

namespace Battlehub.UIControls
{
    public class ItemContainer : MonoBehaviour
    {
        public object Item { get; set; }
        public bool CanSelect { get; set; } = true;
        public virtual bool IsSelected { get; set; }
        public GameObject ItemPresenter => gameObject;
    }
}
