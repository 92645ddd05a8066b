/*
 * Builds and animates the observation table on a TV slide while an observation sequence runs. On
 * the first round start it clones a table item prefab into the left and right column objects, one
 * clone per observation of round 0. It tags each clone's TVAnimator with the observation key, then
 * has the TVAnimationMaster rescan its children. When the user finds an observation by its correct
 * category, the matching cell gets the guessed trigger; when an observation ends undetected, its
 * cell gets the missed trigger. Cells are found by key through the master's animators, so triggers
 * only land once cells whose ids equal the keys exist, built here or prepopulated on the slide.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
    /// <summary>
    /// Adjusts observation TV slide. Populates tv with items and adds animation for TVAnimators attached to the items.
    /// </summary>
    public class DisplayObservationSlideTable : MonoBehaviour
    {
        /// <summary>
        /// FindAnimator reads this master's tvAnimators list, so each handler looks the master up
        /// first while it is still unset.
        /// </summary>
        private Mibeza.UI.TVAnimationMaster tvAnimationMaster;

        /// <summary>
        /// Trigger names sent to a cell's Animator: guessed for a correct find, missed for an
        /// observation that ends undetected, and visible to show a new cell when the round is
        /// marked visibleOnScreen.
        /// </summary>
        private const string guessedTrigger = "guessed";
        private const string missedTrigger = "missed";
        private const string visibleTrigger = "visible";

        /// <summary>
        /// A round 0 with more observations than this is rejected before any cell is built.
        /// </summary>
        private const int MAX_OBSERVATIONS_ON_SCREEN = 10;

        /// <summary>
        /// Both names are looked up with GameObject.Find, so both column objects must be active in
        /// the scene when the round starts; left becomes column index 0 and right index 1.
        /// </summary>
        private const string LEFT_COLUMN_OBSERVATION_GO = "Observations_Left";
        private const string RIGHT_COLUMN_OBSERVATION_GO = "Observations_Right";

        private ObservationSequence observationSequence;

        [SerializeField] private GameObject observationUITableItem;
        /// <summary>
        /// When set, a single-category round fills the left column up to maxPerColumnOverride items
        /// instead of half the observation count rounded up.
        /// </summary>
        [SerializeField] [Tooltip("By default the observations are split in 2 columns in a single category observation.")] private bool overrideMaxPerColumnSingleCategory =false;
        [SerializeField] private int maxPerColumnOverride;
        /// <summary>
        /// When true, nothing is built here, so the cells already on the slide must carry
        /// animationData ids equal to the observation keys.
        /// </summary>
        [SerializeField] [Tooltip("By default the addon will populate the screen when the observation starts. If you're using a TV slide with the items already populated, tick this box. Eg. JIS2")] private bool prePopulated = false;

        /// <summary>
        /// Set once a build gets past the checks, so later round starts do not clone the items
        /// again.
        /// </summary>
        private bool populated = false;

        void Start()
        {
            // Expects an ObservationSequence in the scene; the same three subscriptions are
            // removed in OnDestroy.
            observationSequence = FindObjectOfType<ObservationSequence>();
            observationSequence.OnCorrectCategoryUserTrigger += OnCorrectCategoryUserTrigger;
            observationSequence.OnObservationRoundStart += OnObservationRoundStart;
            observationSequence.OnObservationComplete += OnComplete;
        }

        void OnDestroy()
        {
            observationSequence.OnCorrectCategoryUserTrigger -= OnCorrectCategoryUserTrigger;
            observationSequence.OnObservationRoundStart -= OnObservationRoundStart;
            observationSequence.OnObservationComplete -= OnComplete;
        }

        void OnCorrectCategoryUserTrigger(Observation observation)
        {
            if (observation == null) return;

            if (tvAnimationMaster == null)
            {
                tvAnimationMaster = FindObjectOfType<Mibeza.UI.TVAnimationMaster>();
            }

            // The cell is looked up by observation key; when no animator carries that id, the ?.
            // skips the trigger.
            Animator animator = FindAnimator(observation.key);
            animator?.SetTrigger(guessedTrigger);

            triggeredIDs.Add(observation.key);
        }

        void OnComplete(Observation observation)
        {
            if (observation == null) return;

            if (tvAnimationMaster == null)
            {
                tvAnimationMaster = FindObjectOfType<Mibeza.UI.TVAnimationMaster>();
            }

            //if not detected, turn the missed cell red
            if (!observation.detected)
            {
                Animator animator = FindAnimator(observation.key);
                animator?.SetTrigger(missedTrigger);
            }
        }

        List<string> triggeredIDs = new List<string>();

        /// <summary>
        /// Populates the TV with the observations of the first round and caches their animators.
        /// </summary>
        void OnObservationRoundStart()
        {
            //get the observation round
            ObservationRound observationRound = observationSequence.observationData.rounds[0];

            //make sure there is observations to populate the tV
            if (observationRound.observations == null) return;

            //if not prepopulated, we populate the tv at runtime
            if (populated || prePopulated) return;
            
            //check if there is too many observerations before populating
            if (observationRound.observations.Length > MAX_OBSERVATIONS_ON_SCREEN)
            {
                // Logs and returns without setting populated, so nothing is cloned and the next
                // round start tries again.
                Debug.LogError("Too many observations to display correctly on the TV");
                return;
            }
            //check if the tv has the container gameobjects that we need
            if (GameObject.Find(LEFT_COLUMN_OBSERVATION_GO) == null || GameObject.Find(RIGHT_COLUMN_OBSERVATION_GO) == null)
            {
                // Same early exit; both columns are required even for a single category, because
                // overflow goes to the right column.
                Debug.LogError("The observation slide is missing the left or right column game object. Please check the prefab.");
                return;
            }

            if (tvAnimationMaster == null)
            {
                tvAnimationMaster = FindObjectOfType<Mibeza.UI.TVAnimationMaster>();
            }

            //groupy the categories
            var observationCategories = observationRound.observations.GroupBy(cat => cat.category);
            // Index 0 is the left column and index 1 the right; both the overflow rule and the
            // category rule below index into this list.
            List<Transform> observationContainers = new List<Transform>();
            observationContainers.Add(GameObject.Find(LEFT_COLUMN_OBSERVATION_GO).GetComponent<Transform>());
            observationContainers.Add(GameObject.Find(RIGHT_COLUMN_OBSERVATION_GO).GetComponent<Transform>());

            int maxPerColumn = 0;
            int currentColumnIndex = 0;

            //populate the TV accordingly
            int count = observationCategories.Count();
            // Number of distinct categories; it is 0 only when the observations array is empty,
            // since every observation falls into some group.
            switch (count)
            {
                case 0: //error as there is no categories
                    Debug.LogError("There is no categories in the observation round. Are the observations missing in the observation round asset file?");

                    break;
                case 1: //split the items evenly  
                    //Check if there is a max per column override
                    if (overrideMaxPerColumnSingleCategory == false)
                    { maxPerColumn = (int)System.Math.Ceiling(observationRound.observations.Length / 2m); }
                    else
                    { maxPerColumn = maxPerColumnOverride; }


                    // Example with 7 observations and no override: ceiling of 7/2 gives 4, so
                    // clones go left while the left column holds fewer than 4 children, and the
                    // last three go right. The decimal division keeps the .5 so Ceiling rounds up,
                    // and any children already under the left column count toward the limit.
                    foreach (var categories in observationCategories)
                    {
                        foreach (var observation in categories)
                        {
                            //check if we need to overflow
                            currentColumnIndex = observationContainers[0].childCount < maxPerColumn ? 0 : 1;
                            //instantiate instance
                            GameObject go = Instantiate(observationUITableItem, observationContainers[currentColumnIndex]);
                            // The template needs a TVAnimator with at least one animationData
                            // entry; entry 0 gets the observation key so FindAnimator can match
                            // this cell later.
                            go.GetComponent<Mibeza.UI.TVAnimator>().animationData[0].id = observation.key;
                            //ground title
                            TextMeshProUGUI tmp = go.GetComponentInChildren<TextMeshProUGUI>();
                            if (tmp)
                            {
                                // The text key joins the observation data ID, a slash and the
                                // observation key; for example, ID R1 with key k2 gives R1/k2.
                                tmp.text = Localisation.GetText(observationSequence.observationData.ID + "/" + observation.key, true);
                            }
                            //display on screen
                            if (observationRound.visibleOnScreen)
                            {
                                // Only rounds marked visibleOnScreen show the new cells straight
                                // away.
                                go.GetComponent<Animator>().SetTrigger(visibleTrigger);
                            }
                        }
                    }
                    break;
                // Two categories: Positive observations go left and every other category goes
                // right, with no per-column limit, so one column can take all of up to ten items.
                case 2: //split it side by side
                    maxPerColumn = 5;
                    foreach (var categories in observationCategories)
                    {
                        foreach (var observation in categories)
                        {
                            //select the container based on the category order
                            currentColumnIndex = observation.category == Observation.CategoryEnum.Positive ? 0 : 1;
                            //instantiate the copy
                            GameObject go = Instantiate(observationUITableItem, observationContainers[currentColumnIndex]);
                            go.GetComponent<Mibeza.UI.TVAnimator>().animationData[0].id = observation.key;
                            //ground the title
                            TextMeshProUGUI tmp = go.GetComponentInChildren<TextMeshProUGUI>();
                            if (tmp)
                            {
                                tmp.text = Localisation.GetText(observationSequence.observationData.ID + "/" + observation.key, true);
                            }
                            //display on screen
                            if (observationRound.visibleOnScreen)
                            {
                                go.GetComponent<Animator>().SetTrigger(visibleTrigger);
                            }
                        }
                    }
                    break;
                // Three or more categories: nothing is cloned.
                default: //error cos the slide is not designed for this
                    Debug.LogError("There might be more than 2 categories in the observation and there is no space to display all of them on the TV slide. Please check the observation round asset file.");
                    break;
            }

            // This runs after every switch branch, including the error ones. The master rescans
            // for new TVAnimators, and populated becomes true even when no cell was built.
            tvAnimationMaster.FindAllTVAnimatorsInChilren();
            populated = true;
        }


        /// <summary>
        /// Returns the Animator of the first animationData entry whose id equals the key, scanning
        /// the master's tvAnimators in order, or null when none matches; tvAnimationMaster must
        /// already be set.
        /// </summary>
        Animator FindAnimator(string id)
        {
            foreach (Mibeza.UI.TVAnimator animator in tvAnimationMaster.tvAnimators)
            {
                for (int i = 0; i < animator.animationData.Count; i++)
                {
                    if (animator.animationData[i].id == id)
                    {
                        return animator.animationData[i].animator;
                    }
                }
            }
            return null;
        }

    }
}
