// Stand-in for UnityEngine.Android's Permission and UnityEngine's AndroidJava* (engine stand-in): a desktop has no Android permissions to refuse, so all are granted; there is no Java runtime.
using System;

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string Microphone = "android.permission.RECORD_AUDIO";

        public static bool HasUserAuthorizedPermission(string permission)
        {
            return true;
        }

        public static void RequestUserPermission(string permission)
        {
        }
    }
}

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new PlatformNotSupportedException("No Java runtime outside Android: " + className);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return default;
        }

        public T GetStatic<T>(string fieldName)
        {
            return default;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
