/*
 * Avatar facial emotions and body stances. NoChange is the zero member of both, so a
 * default-initialised field holds NoChange.
 */
using System;

namespace Mibeza.Avatars
{
    [Serializable]
    public enum Emotions
    {
        NoChange,
        Neutral,
        Happy,
        Angry,
        Sad,
        Indecision,
        Fear
    }

    /// <summary>
    /// Stand_ and Lay_ variants are separate values, not combinable flags. Any is 99, outside the
    /// run from 0 to 12.
    /// </summary>
    public enum Stances
    {
        NoChange = 0,
        Neutral = 1,
        Defensive = 2,
        Aggressive = 3,
        Engaged = 4,
        Depressed = 5,
        Unengaged = 6,
        Stand_Neutral = 7,
        Stand_Defensive = 8,
        Stand_Unengaged = 9,
        Stand_Confident = 10,
        Stand_Anxious = 11,
        Lay_Neutral = 12,
        Any = 99
    }
}
