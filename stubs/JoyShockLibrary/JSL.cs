// Stand-in for JoyShockLibrary's JSL: the connected controllers and their states. No controller is present here:
// none connects, and a handle that isn't connected reads as a controller at rest.
public static class JSL
{
    public struct JOY_SHOCK_STATE
    {
        public int buttons;
    }

    public struct IMU_STATE
    {
        public float gyroX, gyroY, gyroZ;
    }

    public static int JslConnectDevices() => 0;

    // Fills the handles of the connected controllers (none) and gives how many it wrote.
    public static int JslGetConnectedDeviceHandles(int[] deviceHandleArray, int size) => 0;

    public static JOY_SHOCK_STATE JslGetSimpleState(int deviceId) => default(JOY_SHOCK_STATE);

    public static IMU_STATE JslGetIMUState(int deviceId) => default(IMU_STATE);

    public static float JslGetPollRate(int deviceId) => 0f;
}
