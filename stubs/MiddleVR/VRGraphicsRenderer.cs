// Stand-in for MiddleVR's VRGraphicsRenderer: the graphics API the display manager renders with.
public enum VRGraphicsRenderer
{
    VRDM_GRAPHICS_RENDERER_UNKNOWN,
    VRDM_GRAPHICS_RENDERER_OPENGL,
    VRDM_GRAPHICS_RENDERER_DIRECT3D9,
    VRDM_GRAPHICS_RENDERER_DIRECT3D11
}
