/*
 * Static wrappers over Unity's Debug logging that output nothing unless the debug flag is on, and
 * append the caller's stack trace to each message.
 */
using UnityEngine;
using System;

class RiverLogger
{
    static string hr = "\n";

    /// <summary>
    /// Off by default, so every call is silent until some code sets this to true.
    /// </summary>
    public static bool debug = false;

    public static void Log(object message)
    {
        if(debug)
        {
            // The message and the extracted stack trace are joined by a newline so the trace
            // starts on its own line.
            Debug.Log(message.ToString() + hr + StackTraceUtility.ExtractStackTrace());
        }
    }

    public static void Log(object message, UnityEngine.Object context)
    {
        if (debug)
        {
            Debug.Log(message.ToString() + hr + StackTraceUtility.ExtractStackTrace(), context);
        }
    }

    public static void LogError(object message)
    {
        if (debug)
        {
            Debug.LogError(message.ToString() + hr + StackTraceUtility.ExtractStackTrace());
        }
    }

    public static void LogError(object message, UnityEngine.Object context)
    {
        if (debug)
        {
            Debug.LogError(message.ToString() + hr + StackTraceUtility.ExtractStackTrace(), context);
        }
    } 

    public static void LogWarning(object message)
    {
        if (debug)
        {
            Debug.LogWarning(message.ToString() + hr + StackTraceUtility.ExtractStackTrace());
        }
    }

    public static void LogWarning(object message, UnityEngine.Object context)
    {
        if (debug)
        {
            Debug.LogWarning(message.ToString() + hr + StackTraceUtility.ExtractStackTrace(), context);
        }
    }

    public static void LogException (Exception e)
    {
        if (debug)
        {
            // Exceptions are passed through as they are, without the extra stack trace that the
            // other methods append.
            Debug.LogException(e);
        }
    }

    public static void Assert (bool condition)
    {
        if (debug)
        {
        }
    }
}
