// Stand-in for UnityEngine's Application (engine stand-in): a desktop player; persistentDataPath is a folder on disk (MIBEZA_DATA_PATH, else under the temp folder); MIBEZA_OFFLINE=1 reports no network.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public enum UserAuthorization
    {
        Microphone = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        public static string persistentDataPath => Folder(Environment.GetEnvironmentVariable("MIBEZA_DATA_PATH") is string p && p.Length > 0 ? p : Path.Combine(Path.GetTempPath(), "Mibeza", "PersistentData"));

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static string version => "1.0.0";

        public static string productName => "Mibeza";

        /// <summary>
        /// This is fixed to English, whereas Unity reports the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static NetworkReachability internetReachability => Environment.GetEnvironmentVariable("MIBEZA_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static bool HasUserAuthorization(UserAuthorization mode) => true;

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new DoneOperation();

        sealed class DoneOperation : AsyncOperation
        {
            public override bool isDone => true;
        }

        /// <summary>
        /// This does nothing here; Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
        }

        // Does not end the process: sends OnApplicationQuit to live behaviours, then raises quitting (the host may end then).
        public static void Quit(int exitCode = 0)
        {
            foreach (Object o in Object.s_Live.ToArray())
            {
                if (o is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Lifecycle.Message(mb, "OnApplicationQuit");
                }
            }
            quitting?.Invoke();
        }
    }
}
