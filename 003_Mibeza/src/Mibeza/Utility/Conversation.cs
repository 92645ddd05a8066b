/*
 * A ScriptableObject that describes a multiple-choice conversation: a script, an ordered list of
 * question parts, and settings for responses, particles, repetition and the camera. Parts are
 * found by ID through linear searches over userDialog. For categorised answers, the category of
 * each chosen answer is counted in categoryTally. At the end, either the highest tally wins or,
 * when even distribution is checked, an all-equal tally is reported with a special index. Tallies
 * are not saved with the asset and stay in memory until ResetTally zeroes them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibeza.Utility
{
    /// <summary>
    /// Conversations that support choice in conversation specified as dialog parts each with some user choices.
    /// </summary>
    [CreateAssetMenu(fileName = "ConversationData", menuName = "Mibeza/Conversation", order = 1)]
    public class Conversation : ScriptableObject, IIdentifiable
    {
        /// <summary>
        /// Lets data saved under the old field name ID still load into id.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("ID")]
        [SerializeField] string id = "conversation";
        public Script script;
        [Tooltip("What type of popups to use for responses?")]
        public ResponsePopupEnum response;
        public Sprite textMessageIcon;
        [Tooltip("Adds a delay between clicking an answer and showing a response (speech or popup) - e.g. for showing tv animtion before popup")]
        public float delayBeforeResponse = 0;
        [Tooltip("Should the app play a sound and show confetti when the user selects the right answer?")]
        public bool showParticles = false;
        public bool displayFinalReviewUI = true;
        [Tooltip("If TRUE, a number of max repetitions can be set for avatars response")]
        public bool limitResponseRepetitions = false;
        [Tooltip("number of max repetitions for avatars response")]
        public int responseRepetitions;
        [Tooltip("Should the app keep asking the user the question until they get the right answer?")]
        public bool repeatUntilCorrectAnswer = true;
        public List<ConversationPart> userDialog;
        public bool randomiseAnswers = true;
        [Tooltip("If FALSE, avatars will not look at user during conversation")]
        public bool avatarsLookAtUser = true;
        public bool categorisedAnswers = false;
        [Tooltip("Evenly distributed answers mean that ALL answers must have the SAME TALLY eg. A=3, B=3 and C=3, etc. If you check for even distribution, the \"even\" port should be the last port in the ports' list in the conversation node.")]
        public bool checkForEvenlyDistributed = false;
        /// <summary>
        /// Order matters here: CalculateWinningCategory breaks ties toward lower indexes, and the
        /// even-distribution result equals Count.
        /// </summary>
        public List<CategoryClass> categoryTally = new List<CategoryClass>();
        public CameraInstruction cameraInstruction;
        public bool enableCameraPanForQuestions = true;


        public string ID => id;

        /// <summary>
        /// Returns the first part whose ID matches, or null when none matches.
        /// </summary>
        public ConversationPart GetPartByID(string id)
        {
            foreach (ConversationPart part in userDialog)
            {
                if (part.ID == id) return part;
            }

            return null;
        }

        /// <summary>
        /// Returns -1 and logs an error when no part matches. When IDs repeat, the first match
        /// wins.
        /// </summary>
        public int GetPartIndexByID(string id)
        {
            for (int i = 0; i < userDialog.Count; i++)
            {
                if (userDialog[i].ID == id) return i;
            }
            Debug.LogError("Cannot find dialog part " + id);
            return -1;
        }
        /// <summary>
        /// Scans from the last category down to the first and compares with &gt;=, so on a tie the
        /// lowest index wins. For example, tallies [2, 5, 5] give index 1. If every tally is zero,
        /// index 0 is returned. The method expects at least one category, because the log line
        /// reads index maxCategoryIndex.
        /// </summary>
        public int CalculateWinningCategory()
        {
            int maxCategoryIndex = 0;
            int lastHighestTally = 0;
            for(int i = categoryTally.Count-1; i >= 0; i--)
            {
                if (categoryTally[i].tally >= lastHighestTally)
                {
                    lastHighestTally = categoryTally[i].tally;
                    maxCategoryIndex = i;
                }
            }
            BSLogger.Log($"Category {categoryTally[maxCategoryIndex].name} won with a tally of {categoryTally[maxCategoryIndex].tally}", BSLogger.LogClassification.Info);
            return maxCategoryIndex;
        }

        /// <summary>
        /// Returns categoryTally.Count, one past the last category index, when every tally equals
        /// the first one. Otherwise it falls back to the index of the winning category. For
        /// example, [3, 3, 3] gives 3 and [3, 4, 3] gives 1. A single category always counts as
        /// even and gives 1. At least one category is expected.
        /// </summary>
        public int CheckIfCategoryTalliesAreEvenlyDistributed()
        {
            int currentTally = categoryTally[0].tally;
            bool isEvenlyDistributed = false;

            for (int i = 0; i < categoryTally.Count; i++)
            {
                if (categoryTally[i].tally == currentTally)
                {
                    isEvenlyDistributed = true;
                    currentTally = categoryTally[i].tally;
                }
                else
                {
                    isEvenlyDistributed = false;
                    break;
                }
            }

            if (isEvenlyDistributed)
            {              
                return categoryTally.Count;
            }
            
            return CalculateWinningCategory();
        }

        /// <summary>
        /// Increments every category with that name, so a name listed twice is counted twice. The
        /// log line then reads the tally of the first match, so the name is expected to exist.
        /// </summary>
        public void AddToCategoryTally(string categoryName)
        {
            foreach(CategoryClass category in categoryTally)
            {
                if (category.name == categoryName)
                {
                    category.tally++;
                }
            }
            BSLogger.Log($"Category {categoryName} tally is now {categoryTally.Find(x => x.name == categoryName).tally}", BSLogger.LogClassification.Info);
        }

        /// <summary>
        /// Needed before a new run, because tallies live only in memory on the asset.
        /// </summary>
        public void ResetTally()
        {
            foreach(CategoryClass category in categoryTally)
            {
                category.tally = 0;
            }
        }
        public enum ResponsePopupEnum { Text, TextMessage }

        [System.Serializable]
        public class CategoryClass
        {
            public string name;
            /// <summary>
            /// Never saved with the asset, so each tally starts at zero when the asset is loaded.
            /// </summary>
            [System.NonSerialized] public int tally;
        }
    }
}
