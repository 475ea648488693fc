// Stand-in for ModestTree.Log (Zenject's bundled ModestTree utilities).

namespace ModestTree
{
    /// <summary>
    /// Info, Warn and Error go to UnityEngine.Debug, as in Zenject.
    /// </summary>
    public static class Log
    {
        public static void Info(string message, params object[] args) => UnityEngine.Debug.Log(Format(message, args));

        public static void Warn(string message, params object[] args) => UnityEngine.Debug.LogWarning(Format(message, args));

        public static void Error(string message, params object[] args) => UnityEngine.Debug.LogError(Format(message, args));

        private static string Format(string message, object[] args) => args == null || args.Length == 0 ? message : string.Format(message, args);
    }
}
