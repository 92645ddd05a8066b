/*
 * Provides a coroutine that yields null once, so a caller that waits on it resumes on the next
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Mibeza.Utility
{
    public static class Flow
    {
        public static IEnumerator WaitForSecondsInterruptable(float duration = 0)
        {
            yield return null;
        }
    }
}
