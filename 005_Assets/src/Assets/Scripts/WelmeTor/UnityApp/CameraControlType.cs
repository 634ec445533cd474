namespace WelmeTor.UnityApp
{
    // The desktop camera's control modes (DesktopCameraController explains each).
    public enum CameraControlType
    {
        /// <summary>
        /// Default value. OnEnable switches the controller to Free, and None gets no handling.
        /// </summary>
        None,
        Free,
        FreeCam,
        Fly,
        Orbit,
        Panning,
        Fix,
        FirstPerson
    }
}
