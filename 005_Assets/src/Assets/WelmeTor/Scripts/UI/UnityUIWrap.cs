/*
 * Base class for UI elements: on enable it ensures an EventTrigger, appends pointer down, up,
 * enter and exit entries that route to the Unity* handlers, and then calls Init; on disable it
 * removes only those entries and calls CleanUp. Subclasses override the virtual hooks. When
 * useCapture is set and a CaptureContext is shared among sibling elements, a press captures the
 * group: hover changes on other elements are held back until release. InternalHover tracks where
 * the pointer really is, and ClientHover tracks which element was told it is hovered.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;


using UnityEngine.EventSystems;


public class UnityUIWrap : MonoBehaviour {

    public bool useCapture = true;
    // Capture context holds state that is shared between buttons at the same level
    public class CaptureContext
    {
        public bool Captured = false;
        /// <summary>
        /// Element the pointer is currently over, updated even during capture.
        /// </summary>
        public UnityUIWrap InternalHover = null;
        /// <summary>
        /// Element that last received OnPointerEnter from this context and has not yet been sent
        /// the matching exit.
        /// </summary>
        public UnityUIWrap ClientHover = null;
    }
    /// <summary>
    /// Null means capture is off for this element and every event goes straight to its hook; it
    /// must be assigned from outside this class.
    /// </summary>
    public CaptureContext captureContext = null;
    private System.Collections.Generic.List<EventTrigger.Entry> addedEntries = new System.Collections.Generic.List<EventTrigger.Entry>();

    // default implementations
    public virtual void Init() { }
    public virtual void CleanUp() { }
    public virtual void OnPointerEnter() { }
    public virtual void OnPointerExit() { }
    public virtual void OnButtonPressed() { }
    public virtual void OnButtonReleased() { }


    void OnEnable()
    {
        var trigger = GetComponent<EventTrigger>();     // add click and hover
        if (trigger == null)
        {
            trigger = gameObject.AddComponent<EventTrigger>();
        }

        // Entries already on the trigger, added elsewhere, sit before this index and are kept when
        // this component is disabled.
        int firstAdded = trigger.triggers.Count;
        EventTrigger.Entry entry = null;
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((data) => { UnityOnPointerDown((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener((data) => { UnityOnPointerUp((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { UnityOnPointerEnter((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => { UnityOnPointerExit((PointerEventData)data); });
        trigger.triggers.Add(entry);
        // Keeps exactly the four entries added here, so disabling and re-enabling does not pile up
        // duplicate listeners.
        addedEntries = trigger.triggers.GetRange(firstAdded, trigger.triggers.Count - firstAdded);

        Init();
    }

    void OnDisable()
    {
        var trigger = GetComponent<EventTrigger>();
        if (trigger != null)
        {
            foreach (var added in addedEntries) trigger.triggers.Remove(added);
        }
        addedEntries.Clear();
        CleanUp();
    }

    public void UnityOnPointerDown(PointerEventData data)
    {
        if (!useCapture || captureContext == null)
        {
            OnButtonPressed();
            return;
        }

        // A press arriving while the group is already captured is ignored, and no pressed hook
        // runs.
        if (!captureContext.Captured)
        {
            captureContext.Captured = true;
            OnButtonPressed();

            // Ends the hover of whichever element was shown as hovered, possibly this one, so
            // nothing looks hovered during the press.
            if(captureContext.ClientHover != null)
            {
                captureContext.ClientHover.OnPointerExit();
                captureContext.ClientHover = null;  // need this or dubs will get hit explicitly
            }

        }
    }

    public void UnityOnPointerUp(PointerEventData data)
    {
        if (!useCapture || captureContext == null)
        {
            OnButtonReleased();
            return;
        }

        if (captureContext.Captured)
        {
            captureContext.Captured = false;
            OnButtonReleased();

            // On release, the element under the pointer becomes ClientHover but receives
            // OnPointerExit rather than OnPointerEnter.
            if(captureContext.InternalHover != null)        // fake an OnPointerEnter
            {
                if(captureContext.ClientHover != null)      // unexpected!
                {
                    Debug.Log("UnityOnPointerUp() Unexpected ClientHover Injected OnPointerExit " + captureContext.ClientHover.gameObject.name);
                    captureContext.ClientHover.OnPointerExit();
                }

                captureContext.InternalHover.OnPointerExit();        // turn off InternalHover scale, meh who cares, but its pretty
                captureContext.ClientHover = captureContext.InternalHover;

            }

        }
    }

    public void UnityOnPointerEnter(PointerEventData data)
    {
        if (!useCapture || captureContext == null)
        {
            OnPointerEnter();
            return;
        }
        // Recorded even while captured so that release can find the element now under the pointer.
        captureContext.InternalHover = this;

        if (!captureContext.Captured)
        {    
            // Sends the previous hovered element an exit first, so at most one element in the
            // group is shown as hovered.
            if(captureContext.ClientHover != null)
            {
                Debug.Log("UnityOnPointerEnter() Injected OnPointerExit " + captureContext.ClientHover.gameObject.name);
                captureContext.ClientHover.OnPointerExit();
            }

            captureContext.ClientHover = this;
            OnPointerEnter();
        }
    }

    public void UnityOnPointerExit(PointerEventData data)
    {
        if (!useCapture || captureContext == null)
        {
            OnPointerExit();
            return;
        }
        captureContext.InternalHover = null;

        // During capture, or when another element holds ClientHover, no exit is sent here, because
        // enter or release handles that element.
        if (!captureContext.Captured && captureContext.ClientHover == this)
        {
            OnPointerExit();
        }
    }

}
