// Stand-in for the Unity engine: Screen, Display, Cursor, QualitySettings and SystemInfo for a window that is never shown.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum FullScreenMode { FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum CursorMode { Auto }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static Resolution[] resolutions => new[] { new Resolution { width = width, height = height } };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public sealed class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
    }

    public static class Cursor
    {
        /// <summary>
        /// Unity changes the mouse cursor image; here every argument is ignored.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        /// <summary>
        /// Unity switches to the quality level at that index; here the call changes nothing.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier {
            get {
                string id = Environment.MachineName;
                foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }) {
                    if (System.IO.File.Exists(file)) { id = System.IO.File.ReadAllText(file).Trim(); break; }
                }
                return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(id))).ToLowerInvariant();
            }
        }

        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// A fixed value; Unity reports the graphics device's memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 50;
        public static int graphicsPixelFillrate => -1;
        public static int maxTextureSize => 16384;
    }
}
