/*
 * Joins a queue's items from front to back, each followed by a newline. A null or empty queue
 * gives an empty string.
 */
using System.Collections;
using System.Collections.Generic;
using Mibeza;
using UnityEngine;

public static class QueueUtils
{   
    public static string ExpandToString<T>( this Queue<T> queue)
    {
        var result = "";
        if (queue != null && queue.Count > 0)
        {
            foreach (var t in queue)
            {
                result += t.ToString() + "\n";
            }
        }

        return result;
    }
}
