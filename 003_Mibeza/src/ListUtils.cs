/*
 * Extension helpers that shuffle lists and strings in place and list items as text.
 */
using System.Collections.Generic;
using Mibeza;
using UnityEngine;

public static class ListUtils
{
    /// <summary>
    /// Walks n down from the last index to 1 and swaps each slot with a random index drawn from the
    /// whole list. Range's int upper bound is exclusive.
    /// </summary>
    public static void Shuffle<T> (this IList<T> list)  
    {  
        int n = list.Count;  
        while (n > 1) 
        {  
            n--;  
            int k = Random.Range(0, list.Count);  
            T value = list[k];  
            list[k] = list[n];  
            list[n] = value;  
        }  
    }

    public static string Shuffle(this string text)
    {
        char[] letters = text.ToCharArray();
        letters.Shuffle();
        return new string(letters);
    }
    
    /// <summary>
    /// Each item is followed by ", ", so the result keeps a trailing separator, and an empty list
    /// gives "".
    /// </summary>
    public static string ExpandToString<T>( this IList<T> list)
    {
        var result = "";
        foreach (var t in list)
        {
            result += t.ToString() + ", ";
        }
        return result;
    }
}
