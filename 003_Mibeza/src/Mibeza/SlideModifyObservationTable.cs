/*
 * Marks observation cells on a TV slide whose animators already exist. A correct-category find
 * sets correctTrigger on the cell with the observation's key and records that key. When an
 * observation completes, its cell gets incorrectTrigger unless the key was recorded. The record is
 * cleared at each round start, so a key found in an earlier round can be marked incorrect again.
 */
using System.Collections.Generic;
using Mibeza.UI;
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
    /// <summary>
    /// Adjusts observation TV slide. Updates predefined animators to correctTrigger or incorrectTrigger based on the find and the observation key.
    /// Assumes object has animator and TVAnimator component.
    /// Overrides missed trigger with correct trigger.
    /// </summary>
    public class SlideModifyObservationTable : MonoBehaviour
    {
        private TVAnimationMaster tvAnimationMaster;

        [SerializeField] private string correctTrigger;
        [SerializeField] private string incorrectTrigger;

        private ObservationSequence observationSequence;

        void Start()
        {
            observationSequence = FindObjectOfType<ObservationSequence>();
            observationSequence.OnCorrectCategoryUserTrigger += OnCorrectCategoryUserTrigger;
            observationSequence.OnObservationComplete += OnComplete;
            // Clearing on round start keeps marks from one round from shielding cells in the next.
            observationSequence.OnObservationRoundStart += ClearTriggeredIDs;
        }

        void OnDestroy()
        {
            observationSequence.OnCorrectCategoryUserTrigger -= OnCorrectCategoryUserTrigger;
            observationSequence.OnObservationComplete -= OnComplete;
            observationSequence.OnObservationRoundStart -= ClearTriggeredIDs;
        }

        void OnCorrectCategoryUserTrigger(Observation observation)
        {
            if (observation == null) return;

            if (tvAnimationMaster == null)
            {
                tvAnimationMaster = FindObjectOfType<TVAnimationMaster>();
            }

            Animator animator = FindAnimator(observation.key);
            animator?.SetTrigger(correctTrigger);

            // Recorded even when no cell matched, so OnComplete still skips this key.
            triggeredIDs.Add(observation.key);
        }

        void OnComplete(Observation observation)
        {
            if (observation == null) return;

            //prevents overwriting a correct mark with an incorrect mark
            foreach (string id in triggeredIDs)
            {
                // A key found earlier in the round returns here, so its correct mark stays in
                // place.
                if (id == observation.key) return;
            }

            if (tvAnimationMaster == null)
            {
                tvAnimationMaster = FindObjectOfType<TVAnimationMaster>();
            }

            Animator animator = FindAnimator(observation.key);
            if (animator == null) return;
            animator?.SetTrigger(incorrectTrigger);
        }

        List<string> triggeredIDs = new List<string>();

        /// <summary>
        /// Returns the first entry with a matching id in the master's list, or null;
        /// tvAnimationMaster must be set first, which both handlers do.
        /// </summary>
        Animator FindAnimator(string id)
        {
            foreach (TVAnimator animator in tvAnimationMaster.tvAnimators)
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

        void ClearTriggeredIDs()
        {
            triggeredIDs.Clear();
        }
    }

}
