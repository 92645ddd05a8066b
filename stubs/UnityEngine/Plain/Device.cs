// Stand-in for UnityEngine's Input, Screen, SystemInfo, Resources, Caching, Gizmos and TextAsset (engine stand-in): no input arrives, the screen is 1920x1080, no resources are found, nothing is drawn.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        RightArrow = 275,
        LeftArrow = 276
    }

    public enum TouchPhase
    {
        Began = 0
    }

    public enum EventType
    {
        MouseDown = 0
    }

    public struct Touch
    {
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        /// <summary>
        /// Always the identity rotation, whatever enabled says. Unity reports the device's real
        /// orientation when a gyroscope is present.
        /// </summary>
        public Quaternion attitude => Quaternion.identity;
    }

    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Gyroscope gyro { get; } = new Gyroscope();

        public static float GetAxis(string axisName) => 0f;
        public static bool GetMouseButton(int button) => false;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable only in this stub, so tests can pick a size. Unity's Screen.width and
        /// Screen.height are read-only and come from the window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    // Read from this machine.
    public static class SystemInfo
    {
        static string uniqueId;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueId == null)
                {
                    string source = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                    uniqueId = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(source))).ToLowerInvariant();
                }
                return uniqueId;
            }
        }

        public static string deviceModel
        {
            get
            {
                const string path = "/sys/class/dmi/id/product_name";
                string model = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
                return model.Length > 0 ? model : Environment.MachineName;
            }
        }
    }

    // The assets the host registers under their paths (stand-in only: Register); a load of any other path finds nothing.
    public static class Resources
    {
        static readonly System.Collections.Generic.Dictionary<string, Object> s_Assets = new System.Collections.Generic.Dictionary<string, Object>();

        public static void Register(string path, Object asset)
        {
            s_Assets[path] = asset;
        }

        public static Object Load(string path) => s_Assets.TryGetValue(path, out Object asset) ? asset : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;

        /// <summary>
        /// The operation is finished before it is returned, and no asset is freed. In Unity it
        /// completes only after the unused assets have been unloaded.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new DoneOperation();

        sealed class DoneOperation : AsyncOperation
        {
            public DoneOperation()
            {
                SetDone();
            }
        }
    }

    // No asset-bundle cache exists here: clearing it always succeeds.
    public static class Caching
    {
        public static bool ClearCache() => true;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true)
        {
        }
    }
}
