/*
 * Forwards Unity log messages of exception type to a shared exception writer, each tagged with the
 * mode it ran in. Only the first instance hooks Application.logMessageReceived in Awake, and any
 * later instance destroys its own component. SubmitException lets callers report through the same
 * tagging path with a status code of their choice. Messages of any other log type are dropped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using WelmeTor.Format.Util;
using WelmeTor.UnityApp;

/// <summary>
///     A class that enables reporting of exceptions by hooking into Unity's logging.
/// </summary>
public class ExceptionsLogManager : MonoBehaviour
{
    public static ExceptionsLogManager Instance;
    private List<string> listOfHandledExeptions = new List<string>();

    private List<string> listOfIgnoredExeptions = new List<string>();

    private List<string> listOfIgnoredStackTrace = new List<string>();

    private void Awake()
    {
        // A second instance removes only this component, not its GameObject. This keeps one log
        // hook and leaves Instance pointing to the first instance.
        if (Instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        Instance = this;
        // The three-argument overload is the only one that fits the log callback signature, so
        // Unity-raised exceptions always report status 500.
        Application.logMessageReceived += HandleException;
        Debug.Log("[Exception Log] Setup done");
    }

    public void SubmitException(string logString, string stackTrace, LogType type, int statusCode = 500)
    {
        // Four arguments resolve to the overload that carries statusCode. A type other than
        // LogType.Exception writes nothing.
        HandleException(logString, stackTrace, type, statusCode);
    }

    private void HandleException(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            var prefix = "";
            // When both flags are set, the cave check runs second, so "[cave]" wins over
            // "[standalone]".
            if (GlobalData.Options.IsStandalone)
                prefix = "[standalone]";
            if (GlobalData.Settings.caveSettings.IsActive)
                prefix = "[cave]";
            var sourceType = "Exception";
            Exceptions.Write(Exceptions.SourceType.UnityClient, prefix + sourceType, logString, stackTrace,
                statusCode: 500, version: Application.version);
        }
    }

    private void HandleException(string logString, string stackTrace, LogType type, int statusCode = 500)
    {
        if (type == LogType.Exception)
        {
            var prefix = "";
            if (GlobalData.Options.IsStandalone)
                prefix = "[standalone]";
            if (GlobalData.Settings.caveSettings.IsActive)
                prefix = "[cave]";
            var sourceType = "Exception";
            
            // Unlike the callback path, the status code comes from the caller and the version gets
            // a "v" prefix.
            Exceptions.Write(Exceptions.SourceType.UnityClient, 
                prefix + sourceType,
                logString,
                stackTrace,
                statusCode: statusCode,
                version: "v" + Application.version);
        }
    }
}
