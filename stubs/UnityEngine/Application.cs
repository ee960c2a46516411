// Stand-in for the Unity engine: Application as a Linux player; its folders live under $PROGRAM_DATA_DIR (default ~/.program).
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16, Switch = 32
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        static string Root {
            get {
                string dir = Environment.GetEnvironmentVariable("PROGRAM_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".program");
                return Path.GetFullPath(dir);
            }
        }

        static string Folder(string name)
        {
            string dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string dataPath => Folder("Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath => Folder("persistent");
        public static string temporaryCachePath => Folder("cache");

        // Set only by a job test, for the moment it needs another host system.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        /// <summary>
        /// Always true here, whereas Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "";

        public static NetworkReachability internetReachability {
            get {
                try {
                    return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                }
                catch (Exception) {
                    return NetworkReachability.NotReachable;
                }
            }
        }

        /// <summary>
        /// Only logs the address here, whereas Unity opens it in the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) {
                foreach (Func<bool> ask in wantsToQuit.GetInvocationList()) {
                    if (!ask()) return;
                }
            }
            s_QuitCancelled = false;
            Player.SendToAll("OnApplicationQuit");
            if (s_QuitCancelled) {
                s_QuitCancelled = false;
                return;
            }
            quitting?.Invoke();
            PlayerPrefs.Save();
            // Written again as the player's process ends, after the scenes' objects are destroyed (their OnDestroy may set some).
            AppDomain.CurrentDomain.ProcessExit += (_, _) => PlayerPrefs.Save();
            Environment.ExitCode = exitCode;
            EngineLoop.RequestQuit();
        }

        static bool s_QuitCancelled;

        // Called from OnApplicationQuit, the quit goes no further; the program keeps running.
        public static void CancelQuit() => s_QuitCancelled = true;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
