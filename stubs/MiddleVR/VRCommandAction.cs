// Stand-in for MiddleVR's VRCommandAction: what a [VRCommand] method does when its command arrives.
public enum VRCommandAction
{
    Trigger
}
