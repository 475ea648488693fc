// Stand-in for UnityEngine.Application, Cursor, Screen and Gizmos (UnityEngine.CoreModule).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_assetsRoot;
        private static string s_persistentDataPath;

        public static event Action quitting;

        // Stand-in: the folder holding the game's Assets (default: Assets/ next to the program).
        public static string AssetsRoot
        {
            get => s_assetsRoot ??= Path.Combine(AppContext.BaseDirectory, "Assets");
            set => s_assetsRoot = value;
        }

        public static string persistentDataPath
        {
            get => s_persistentDataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TavernGame");
            set => s_persistentDataPath = value;
        }

        public static string dataPath => AssetsRoot;

        public static string streamingAssetsPath => Path.Combine(AssetsRoot, "StreamingAssets");

        public static string version { get; set; } = "0.1.0";

        /// <summary>
        /// Always true, unlike Unity in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        // Stand-in: set by Quit(); the host ends its loop when it sees it.
        public static bool IsQuitRequested { get; private set; }

        public static void Quit() => Quit(0);

        /// <summary>
        /// Ignores the exit code and exits nothing, where Unity shuts the player down; repeat calls
        /// do nothing.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (IsQuitRequested)
            {
                return;
            }
            IsQuitRequested = true;
            quitting?.Invoke();
        }

        internal static void ResetState()
        {
            IsQuitRequested = false;
            quitting = null;
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, unlike Unity, which reports the current window size.
        /// </summary>
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
