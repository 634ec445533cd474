using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Logging class.
/// </summary>
[BindingAttribute2("Log", typeof(OnlineMapsControlBase), false)]
[AddComponentMenu("SylaRa/Online Maps/Plugins/Log")]
public class OnlineMapsLog : MonoBehaviour
{
    private static OnlineMapsLog _instance;

    private static bool destroyed = false;

    /// <summary>
    /// Enable to show requests in log.
    /// </summary>
    public bool showRequests;

    /// <summary>
    /// If the log will display in UI.
    /// </summary>
    public bool logOnUI;

    private static List<string> lines = new List<string>();

    /// <summary>
    /// Returns the handle to an instance of the OnlineMapsLog class.
    /// </summary>
    public static OnlineMapsLog Instance
    {
        get
        {
            if (_instance == null && !destroyed)
            {
                _instance = FindObjectOfType<OnlineMapsLog>();
                // A failed lookup is remembered, so FindObjectOfType is not repeated on every
                // call; after that, only OnEnable can set the instance.
                destroyed = _instance == null;
            }
            return _instance;
        }
    }

    private void OnEnable()
    {
        // The most recently enabled component becomes the instance, even after a failed lookup.
        _instance = this;
    }

    private void OnGUI()
    {
        if (!logOnUI) return;
        foreach (string line in lines) GUILayout.Label(line);
    }

    private static bool CanLog(LogLevel requestType)
    {
        if (Instance == null) return false;
        // Only request messages pass, and only while showRequests is on.
        return requestType == LogLevel.request && Instance.showRequests;
    }

    /// <summary>
    /// Sends an info message.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="requestType">The message is from a request?</param>
    public static void Info(string message, LogLevel requestType)
    {
        if (!CanLog(requestType)) return;

        Debug.Log(message);

        AddLine(message);
    }

    /// <summary>
    /// Sends a warning message.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="requestType">The message is from a request?</param>
    public static void Warning(string message, LogLevel requestType)
    {
        if (!CanLog(requestType)) return;

        Debug.LogWarning(message);

        AddLine("[WARNING] " + message);
    }

    private static void AddLine(string message)
    {
        // Instance is non-null here because both callers check CanLog first.
        if (!Instance.logOnUI) return;
        while (lines.Count >= 20) lines.RemoveAt(lines.Count - 1);
        // Newest line goes first; the oldest are dropped from the end so at most 20 remain.
        lines.Insert(0, message);
    }

    public enum LogLevel
    {
        request = 0
    }
}
