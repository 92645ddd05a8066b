/*
 * Waits the given seconds of scaled time in a coroutine, but frames during a soft pause add
 * nothing.
 */
using System.Collections;
using UnityEngine;

namespace Mibeza.Utility
{
    public static class YieldUtil
    {
        public static IEnumerator WaitForSecondsPausable(float secs)
        {
            var t = 0f;
            // For secs of 0 or less it ends without yielding.
            while (t < secs)
            {
                yield return null;
                if (!AppSettings.SoftPaused)
                {
                    t += Time.deltaTime;
                }
            }
        }
    }
}
