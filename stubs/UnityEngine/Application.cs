// Stands in for the Unity engine: UnityEngine.Application (a Linux player on this machine).
using System;
using System.IO;

namespace UnityEngine
{
    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void RaiseQuitting() => quitting?.Invoke();

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static bool isFocused => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version => "1.0";
        public static string identifier => "local.mt";
        public static string productName => "MT";
        public static string companyName => "";
        public static string unityVersion => "2019.4";

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Unity gives per-user folders for these. Here both are folders in the working directory,
        /// created if absent on every read.
        /// </summary>
        public static string persistentDataPath => Folder("PersistentData");
        public static string temporaryCachePath => Folder("TemporaryCache");

        static string Folder(string name)
        {
            var path = Path.Combine(Directory.GetCurrentDirectory(), name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// This only logs the address, whereas Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        /// <summary>Asks the player loop to stop after this frame.</summary>
        public static void Quit() => PlayerLoop.quitRequested = true;

        /// <summary>
        /// The exit code is ignored here, whereas Unity exits the process with it.
        /// </summary>
        public static void Quit(int exitCode) => Quit();
    }
}
