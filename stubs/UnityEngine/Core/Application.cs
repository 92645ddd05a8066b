// Stand-in for UnityEngine's Application (engine stand-in): a desktop player; persistentDataPath is a folder on disk (MIBEZA_DATA_PATH, else under the temp folder).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        Dutch = 9,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Portuguese = 28,
        Spanish = 34,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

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

        public static string temporaryCachePath => Folder(Path.Combine(Path.GetTempPath(), "Mibeza", "Cache"));

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static bool isMobilePlatform => false;

        public static string version => "1.0.0";

        public static string productName => "Mibeza";

        public static string companyName => "Mibeza";

        public static string identifier => "com.mibeza.mibeza";

        public static string unityVersion => "2022.3.0f1";

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; } = true;

        public static bool HasUserAuthorization(UserAuthorization mode) => true;

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new DoneOperation();

        sealed class DoneOperation : AsyncOperation
        {
            public override bool isDone => true;
        }

        public static void OpenURL(string url)
        {
        }

        // Does not end the process: sends OnApplicationQuit to live behaviours.
        public static void Quit(int exitCode = 0)
        {
            foreach (Object o in Object.s_Live.ToArray())
            {
                if (o is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Lifecycle.Message(mb, "OnApplicationQuit");
                }
            }
        }
    }
}
