/*
 * Holds the string keys for UI sound effects as static readonly fields, so callers name a sound by
 * field rather than by literal. Being static readonly rather than const, each value is read at run
 * time instead of being copied into the code that uses it.
 */
using UnityEngine;
namespace Mibeza.Audio
{
    public class UISounds
    {
        public static readonly string Click = "click";
        public static readonly string Appear = "appear";
        /// <summary>
        /// Disappear, and Move below, hold the same string as Appear, so the three fields are equal
        /// by value and cannot be told apart by their key.
        /// </summary>
        public static readonly string Disappear = "appear";
        public static readonly string Positive = "positive";
        public static readonly string Negative = "negative";
        public static readonly string AchievementMinor = "acheivementMinor";
        public static readonly string AchievementMajor = "acheivementMajor";
        public static readonly string Transition = "transition";
        public static readonly string Reveal = "reveal";
        public static readonly string Rewind = "rewind";
        public static readonly string MenuBackgroundLoop = "menuBG";
        public static readonly string Move = "appear";
        public static readonly string Notification = "notification";
        public static readonly string Beep = "beep";
        public static readonly string Pelnetro = "pelnetro";
        public static readonly string Checkpoint = "checkpoint";
        public static readonly string CorrectObservation = "goodObservation";
        public static readonly string IncorrectObservation = "badObservation";
        public static readonly string Faster = "faster";
        public static readonly string Slower = "slower";
        public static readonly string TextMessage = "textMessage";
        public static readonly string SlideNotification = "slideNotification";
    }
}
