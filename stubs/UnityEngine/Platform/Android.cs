// Stand-in for UnityEngine.Android's Permission and UnityEngine's AndroidJava* (engine stand-in): a desktop has no Android permissions to refuse, so all are granted; there is no Java runtime, but UnityPlayer's currentActivity hands in a launch intent whose string extras are those MIBEZA_INTENT_EXTRAS sets ("name=value;name=value"), none without it.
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
    // The player class, its current activity and the activity's intent all answer as one object.
    public class AndroidJavaObject : IDisposable
    {
        internal AndroidJavaObject()
        {
        }

        // getIntent gives the intent; getStringExtra(name) the value MIBEZA_INTENT_EXTRAS gives the name, or null.
        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "getIntent")
            {
                return (T)(object)new AndroidJavaObject();
            }
            return (T)(object)EngineLoop.Setting("MIBEZA_INTENT_EXTRAS", (string)args[0]);
        }

        // currentActivity, the activity that the launcher started.
        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)new AndroidJavaObject();
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
