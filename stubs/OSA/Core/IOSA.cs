// Stand-in for Com.TheFallenGames.OSA.Core.IOSA: an OSA list view, which scrolls by the drags handed to it.
using UnityEngine.EventSystems;

namespace Com.TheFallenGames.OSA.Core
{
    public interface IOSA
    {
        void OnBeginDrag(PointerEventData eventData);

        void OnDrag(PointerEventData eventData);

        void OnEndDrag(PointerEventData eventData);

        void ScrollTo(int itemIndex, float normalizedOffsetFromViewportStart = 0f, float normalizedPositionOfItemPivotToUse = 0f);
    }
}
