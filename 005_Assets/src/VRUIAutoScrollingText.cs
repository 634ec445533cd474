/*
 * Scrolls overflowing text horizontally at a steady speed, pauses 1.5 seconds at each end, then
 * jumps back to the start.
 */
using UnityEngine;
using UnityEngine.UI;
public class VRUIAutoScrollingText : MonoBehaviour {

    public float PixelSpeedPerSecond = 30;
    private ScrollRect _scrollRect;
    private RectTransform _content;
    private RectTransform _viewport;
    private bool _lock;

    private void Start()
    {
        _scrollRect = GetComponentInChildren<ScrollRect>();
        // Depends on the fixed child path "Scroll View/Viewport" with a "Content" child; a missing
        // object makes Find return null and this line throw.
        _viewport = transform.Find("Scroll View/Viewport").GetComponent<RectTransform>();
        _content = _viewport.Find("Content").GetComponent<RectTransform>();
    }

    void Update()
    {
        // Text that fits is pinned left and scrolling is switched off, checked again every frame.
        if(_content.sizeDelta.x < _viewport.sizeDelta.x)
        {
            _scrollRect.horizontalNormalizedPosition = 0;
            _scrollRect.horizontal = false;
            return;
        }

        // Set while an Invoke is pending, so the position is not moved during a pause.
        if (_lock) return;

        if (_scrollRect.horizontalNormalizedPosition >= 0.99f)
        {
            _lock = true;
            _scrollRect.horizontalNormalizedPosition = 1;
            // At the right end Reset returns to 0; the next Update then sees 0 and schedules Play,
            // giving a pause at both ends.
            Invoke("Reset", 1.5f);
        }
        else if (_scrollRect.horizontalNormalizedPosition <= 0.01f)
        {
            _lock = true;
            _scrollRect.horizontalNormalizedPosition = 0;
            Invoke("Play", 1.5f);
        }
        else if (_scrollRect.horizontalNormalizedPosition > 0.01f)
        {
            // For speed 30 and content width 600, the position advances 0.05 per second.
            _scrollRect.horizontalNormalizedPosition += (PixelSpeedPerSecond / _content.sizeDelta.x) * Time.deltaTime;
        }
    }

    void Reset()
    {
        CancelInvoke();
        _scrollRect.horizontalNormalizedPosition = 0;
        _lock = false;
    }

    void Play()
    {
        CancelInvoke();
        // 0.02 sits just above the 0.01 start zone, so the next Update moves the text instead of
        // pausing again.
        _scrollRect.horizontalNormalizedPosition = 0.02f;
        _lock = false;
    }

}
