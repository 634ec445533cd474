/*
 * Specializes the generic interactive element manager for DrawingElement items, passing its own
 * type as the first generic argument. Whenever the component is enabled, it runs the base enable
 * logic and then stores itself in _instance, so a later enable of another manager replaces the
 * stored reference.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drawing element manager - Allows you to control drawing elements.
/// Inherits from OnlineMapsInteractiveElementManager with type DrawingElement.
/// </summary>
[AddComponentMenu("")]
public class OnlineMapsDrawingElementManager : OnlineMapsInteractiveElementManager<OnlineMapsDrawingElementManager, DrawingElement>
{
    /// <summary>
    /// Each ActivateInstance method repeats the OnEnable body in the same order: base.OnEnable
    /// first, then the assignment to _instance.
    /// </summary>
    protected void ActivateInstance01() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance02() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance03() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance04() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance05() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance06() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance07() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance08() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance09() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance10() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance11() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance12() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance13() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance14() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance15() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance16() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance17() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance18() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance19() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance20() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance21() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance22() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance23() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance24() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance25() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance26() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance27() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance28() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance29() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance30() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance31() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance32() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance33() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance34() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance35() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance36() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance37() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance38() { base.OnEnable(); _instance = this; }

    /// <summary>
    /// Unity calls OnEnable every time the component becomes enabled and active, so _instance is
    /// refreshed on each enable, not only when the component is first created.
    /// </summary>
    protected override void OnEnable()
    {
        // The base setup runs first, so its enable logic has finished before this manager is
        // published through _instance.
        base.OnEnable();
        // The last writer wins: if several managers are enabled, _instance refers to whichever one
        // was enabled most recently.
        _instance = this;
    }

    /// <summary>
    /// These methods follow the same two-step pattern as those above OnEnable, and any call
    /// reassigns _instance to this component.
    /// </summary>
    protected void ActivateInstance39() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance40() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance41() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance42() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance43() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance44() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance45() { base.OnEnable(); _instance = this; }
    protected void ActivateInstance46() { base.OnEnable(); _instance = this; }
    /// <summary>
    /// Nothing here checks whether the component is already enabled, so calling one of these
    /// methods again still repeats base.OnEnable.
    /// </summary>
    protected void ActivateInstance47() { base.OnEnable(); _instance = this; }
}
