/*
 * Recycles float arrays by exact length so callers can borrow scratch buffers without allocating
 * each time. Take pops a stored array of the requested length under a shared lock, or allocates
 * one when none is stored. PutBack files an array under its own length for a later Take.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PitchDetector
{
    using System.Collections.Generic;


    public class ArrayPool
    {
        /// <summary>
        /// Keyed by array length with one stack per length, so the most recently returned array of
        /// a size is the next one handed out.
        /// </summary>
        static Dictionary<int, Stack<float[]>> freeList = new Dictionary<int, Stack<float[]>>();

        static readonly object listAccessLock = new object();

        public static float[] Take(int n)
        {
            float[] t = null;

            lock (listAccessLock)
            {
                if (freeList.ContainsKey(n))
                {
                    var s = freeList[n];
                    if (s.Count > 0)
                    {
                        t = s.Pop();
                    }
                }
            }

            if (t == null)
            {
                t = new float[n];
            }
            else
            {
                // Zeroed so a reused array looks the same to the caller as a newly allocated one.
                System.Array.Clear(t, 0, t.Length);
            }

            return t;
        }

        public static void PutBack(float[] arr)
        {
            if (arr == null)
                return;

            lock (listAccessLock)
            {
                if (!freeList.ContainsKey(arr.Length))
                    freeList[arr.Length] = new Stack<float[]>();

                freeList[arr.Length].Push(arr);
            }
        }
    }
}
