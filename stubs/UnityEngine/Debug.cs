// Stand-in for UnityEngine.Debug (UnityEngine.CoreModule): logs go to the console and to the Logged event.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static readonly object s_lock = new object();

        // Stand-in: raised for every log line (tests listen to it).
        public static event Action<LogType, string> Logged;

        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);

        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message);
            }
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        public static void Break()
        {
        }

        private static void Write(LogType type, object message)
        {
            string text = message is null ? "Null" : message.ToString();
            string prefix = type switch
            {
                LogType.Warning => "Warning: ",
                LogType.Log => string.Empty,
                _ => "Error: ",
            };
            lock (s_lock)
            {
                Console.Out.WriteLine(prefix + text);
            }
            Logged?.Invoke(type, text);
        }
    }
}
