using System.Collections;
using UnityEngine;

namespace Mibeza.Utility
{
    /// <summary>
    /// Runs coroutines for code that is not a MonoBehaviour, on one object kept across
    /// scene loads.
    /// </summary>
    public class Runnable : MonoBehaviour
    {
        private static Runnable runner;

        public static Coroutine Run(IEnumerator routine)
        {
            if (runner == null)
            {
                var go = new GameObject("Runnable");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<Runnable>();
            }
            return runner.StartCoroutine(routine);
        }
    }
}
