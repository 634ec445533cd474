// What changed the zoom (mouse wheel, double click...): declared nowhere in 005.
public enum ZoomTrigger
{
    wheel,
    doubleClick,
    gesture,
    keyboard
}
