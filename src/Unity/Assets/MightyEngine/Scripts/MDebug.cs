/*
 * Filters log output by a static level before forwarding it to Unity's Debug. Errors always print,
 * and warnings print at Warnings or Verbose. Plain Log and all its colour-named variants print
 * only at Verbose, because each variant forwards unchanged to Log.
 */
using UnityEngine;

public static class MDebug
{
    /// <summary>
    /// The declared order Errors &lt; Warnings &lt; Verbose drives the &gt;= checks, so inserting
    /// or reordering values changes which messages pass.
    /// </summary>
    public enum LogLevel
    {
        Errors,
        Warnings,
        Verbose
    }

    /// <summary>
    /// The level starts at Verbose, so everything prints until SetLogLevel lowers it.
    /// </summary>
    private static LogLevel currentLogLevel = LogLevel.Verbose;

    public static void SetLogLevel(LogLevel level)
    {
        currentLogLevel = level;
    }

    public static void Log(object message, Object context = null)
    {
        // For example, after SetLogLevel(LogLevel.Warnings), Log output is dropped while
        // LogWarning and LogError still print.
        if (currentLogLevel >= LogLevel.Verbose)
        {
            Debug.Log(message, context);
        }
    }

    public static void LogWarning(object message, Object context = null)
    {
        if (currentLogLevel >= LogLevel.Warnings)
        {
            Debug.LogWarning(message, context);
        }
    }

    public static void LogError(object message, Object context = null)
    {
        // There is no level check here, so errors show even at the Errors level.
        Debug.LogError(message, context);
    }

    /// <summary>
    /// This and every colour-named method below pass straight to Log, so the Verbose filter applies
    /// to them too.
    /// </summary>
    public static void LogGreen(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogYellow(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogSeaFoam(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogOrange(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogPink(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogBlue(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogWhite(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogLtBlue(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogRed(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogCarnation(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogBlack(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogSalmon(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogPurple(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogDarkRed(object message, Object context = null)
    {
        Log(message, context);
    }

    public static void LogChatreuse(object message, Object context = null)
    {
        Log(message, context);
    }
}
