using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drawing element manager - Allows you to control drawing elements.
/// Inherits from OnlineMapsInteractiveElementManager with type DrawingElement.
/// </summary>
[AddComponentMenu("")]
public class OnlineMapsDrawingElementManager : OnlineMapsInteractiveElementManager<OnlineMapsDrawingElementManager, DrawingElement>
{
    protected override void ActivateInstance01() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance02() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance03() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance04() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance05() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance06() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance07() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance08() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance09() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance10() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance11() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance12() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance13() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance14() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance15() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance16() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance17() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance18() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance19() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance20() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance21() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance22() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance23() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance24() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance25() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance26() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance27() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance28() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance29() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance30() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance31() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance32() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance33() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance34() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance35() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance36() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance37() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance38() { base.OnEnable(); _instance = this; }

    protected override void OnEnable()
    {
        base.OnEnable();
        _instance = this;
    }

    protected override void ActivateInstance39() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance40() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance41() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance42() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance43() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance44() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance45() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance46() { base.OnEnable(); _instance = this; }
    protected override void ActivateInstance47() { base.OnEnable(); _instance = this; }
}
