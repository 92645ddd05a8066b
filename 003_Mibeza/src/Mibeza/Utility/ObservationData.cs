/*
 * A ScriptableObject for an observation sequence that lists characters, a script and rounds,
 * together with Observation, a single moment the user should spot. Each observation names speech
 * parts, replay camera settings and an expected category. At runtime, the user's detection, chosen
 * category and click time are recorded on it.
 */
using System;
using UnityEngine;

namespace Mibeza.Utility
{
    [CreateAssetMenu(fileName = "Observations", menuName = "Mibeza/Observation Sequence", order = 1)]
    public class ObservationData : ScriptableObject, IIdentifiable
    {
        [SerializeField]
        private string id = "observation";
        
        public bool showInstructions = true;
        public string[] characters;
        public Script script;
        public ObservationRound[] rounds;
        
        public string ID => id;
    }

    
    [Serializable]
    public class Observation
    {
        [Tooltip("This should match the name of speech part")]
        public string key;

        [Tooltip("This is only used for editor clarity")]
        public string description;

        [Tooltip("remove replayPoV to set ReplayCameraDirecion")]
        public string replayPoV;

        [Tooltip("replayCameraDirection will only apply if this is manually set to true set useReplayCameraDirection to false to set replayPoV")]
        public bool useReplayCameraDirection;
        [Tooltip("optional alternative camera direction")]
        public CameraInstruction replayCameraDirection;

        public string[] speechPartIDs;
        public int replayPreroll = 0;

        public enum CategoryEnum { Positive, Negative, Neutral }
        public CategoryEnum category = CategoryEnum.Negative;
        [NonSerialized] public CategoryEnum categoryDetected = CategoryEnum.Negative;

        [NonSerialized] public bool detected;
        [NonSerialized] public float clickTime;

        public const int GRACE_PERIOD = 2;

        /// <summary>
        /// True only when the user both detected the moment and chose its expected category. An
        /// undetected observation gives false even though both categories start as Negative.
        /// </summary>
        public bool UserCorrectlyObserved()
        {
            return detected && categoryDetected == category;
        }
    }
}
