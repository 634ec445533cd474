/// <summary>
/// Both methods write a message to the Unity console, prefixed with the source object's runtime
/// type name in square brackets.
/// </summary>
public static class ModLogger {
    public static void LogInfo(object source, string message) {
        UnityEngine.Debug.Log(Format(source, message));
    }
    public static void LogError(object source, string message) {
        UnityEngine.Debug.LogError(Format(source, message));
    }

    static string Format(object source, string message) {
        // GetType returns the runtime type, so a subclass logs its own name, and a null source
        // throws here.
        var typeName = source.GetType().Name;
        return string.Format("[{0}]: {1}", typeName, message);
    }
}
