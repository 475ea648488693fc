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

        public static void Log(object message) => Write(LogType.Log, message);

        /// <summary>
        /// The context object is ignored here; Unity uses it to highlight that object in the
        /// Editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        /// <summary>
        /// Nothing is drawn here; Unity draws the ray as a line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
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
