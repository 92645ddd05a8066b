/*
 * ScriptableObject asset listing slide triggers alongside the watermark settings for all slides.
 * Each trigger names a prefab to spawn on a receiver, an animation defined in that prefab, a TV
 * command and focus options. Callers fetch a trigger by ID through a linear scan.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibeza;

[CreateAssetMenu(fileName = "SlideBank", menuName = "Mibeza/SlideBank", order = 1)]
public class SlideBank : ScriptableObject
{
    [System.Serializable]
    public class SlideTrigger
    {
        public string ID;
        
        [Tooltip("Prefab you want to be spawn on the SlideReciever")]
        public GameObject slidePrefab;
        public LocalisationID localisationID;

        [Tooltip("Animate you want to play - these are defined within the slidePrefab")]
        public string animationID;

        [Tooltip("Animates the TV e.g. reset, appear")]
        public string tvCommand;
        public bool disableFocus;
        
        [Tooltip("If you want to override the focus background, if not will use default or whiteboard (depending on TV ID)")]
        public Sprite focusBackgroundOverride;

        [Tooltip("The name of the script target you want the slide to be spawned - default TV")]
        public string slideRecieverID = "TV";
        /// <summary>
        /// Defaults to true; the constructor has no parameter for it, so triggers built in code
        /// stay vertical unless changed afterwards.
        /// </summary>
        public bool isVertical = true;


        /// <summary>
        /// Every argument overwrites its field, including slideRecieverID, so passing null replaces
        /// the "TV" default.
        /// </summary>
        public SlideTrigger(string _ID, GameObject _slidePrefab, LocalisationID _localisationID, string _animationID, string _slideRecieverID, string _tvCommand, bool _disableFocus, Sprite _focusBackgroundOverride)
        {
            ID = _ID;
            slidePrefab = _slidePrefab;
            localisationID = _localisationID;
            animationID = _animationID;
            slideRecieverID = _slideRecieverID;
            tvCommand = _tvCommand;
            disableFocus = _disableFocus;
            focusBackgroundOverride = _focusBackgroundOverride;
        }
    }
    
    [Header("Watermark settings")]
    [Tooltip("If enabled there will be a watermark on the slides")]
    public bool enableWatermark = false;
    public string watermarkText = "Watermark text";
    public GameObject watermarkPrefab;

    [Header("Slides")]
    public List<SlideTrigger> slideTriggers = new List<SlideTrigger>();

    /// <summary>
    /// The first trigger in list order wins when IDs repeat, and matching is case-sensitive. An
    /// unknown ID logs a warning and returns null, so callers must check the result.
    /// </summary>
    public SlideTrigger GetSlideTriggerByID(string id)
    {
        //loop through slideTriggers and return the one with the matching id
        foreach (var slideTrigger in slideTriggers)
        {
            if (slideTrigger.ID == id)
            {
                return slideTrigger;
            }
        }

        Debug.LogWarning("Could not find slide trigger " + id + " from slideBank.");
        return null;
    }
}
