using UnityEngine;

namespace Mibeza.Utility
{
    /// <summary>
    /// MonoBehaviours stick around in the scene hierarchy so we don't need to persist singletons.
    /// We'll just have singletons that are accessible anywhere. 
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static object instanceLock = new object();
        private static T instance = null;

        public static bool IsInstantiated => instance != null;


        /// <summary>
        /// Access singleton instance through this propriety.
        /// </summary>
        public static T Instance
        {
            get
            {
                // Lazily finds the first active T in the loaded scenes and caches it. If none
                // exists it logs a warning and returns null. A destroyed instance compares equal
                // to null, so the next access searches again.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = (T)FindObjectOfType(typeof(T));
                        if (instance == null)
                        {
                            Debug.LogWarning("Singleton not instantiated");
                        }
                    }
 
                    return instance;
                }
            }
        }
    }
}
