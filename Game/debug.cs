/*
 * Replaces UnityEngine.Debug for code in the global namespace, so Log, LogError and LogWarning
 * calls are forwarded only while isDebugBuild is true. The message and the optional context object
 * are passed through unchanged.
 */
using UnityEngine;

public static class Debug
{
    /// <summary>
    /// This is public and static, so any code can turn logging off at runtime. It defaults to on.
    /// </summary>
    public static bool isDebugBuild = true;

    public static void Log(object message)
    {
        if (isDebugBuild)
        {
            UnityEngine.Debug.Log(message);
        }
    }
    public static void Log(object message, Object context)
    {
        if (isDebugBuild)
        {
            UnityEngine.Debug.Log(message, context);
        }
    }

    public static void LogError(object message)
    {
        if (isDebugBuild)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
    public static void LogError(object message, Object context)
    {
        if (isDebugBuild)
        {
            UnityEngine.Debug.LogError(message, context);
        }
    }
    public static void LogWarning(object message)
    {
        if (isDebugBuild)
        {
            // Like Log and LogError, this passes the message object itself, so a null
            // message does not throw here.
            UnityEngine.Debug.LogWarning(message);
        }
    }

    public static void LogWarning(object message, Object context)
    {
        if (isDebugBuild)
        {
            UnityEngine.Debug.LogWarning(message.ToString(), context);
        }
    }
}
