// Stand-in for UnityEngine.Debug (working: writes to the console, and raises Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, null);

        public static void Log(object message, Object context) => Write(LogType.Log, message, context);

        public static void LogWarning(object message) => Write(LogType.Warning, message, null);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);

        public static void LogError(object message) => Write(LogType.Error, message, null);

        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);

        public static void LogException(Exception exception) => LogException(exception, null);

        /// <summary>
        /// The context object is dropped here and in Write; Unity uses it only to tie the console
        /// entry to that object in the editor.
        /// </summary>
        public static void LogException(Exception exception, Object context) =>
            Application.WriteLog(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace);

        // Drawing and pausing belong to the editor; here they do nothing.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
        }

        public static void Break()
        {
        }

        private static void Write(LogType type, object message, Object context) =>
            Application.WriteLog(type, message?.ToString() ?? "Null", Environment.StackTrace);
    }
}
