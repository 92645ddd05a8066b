/*
 * Replays a stored result as animated fill bars. On the Replay command it reads a comma-separated
 * list of integers from the current session state and scales each one from the min..max range to
 * 0..1. It then tweens a float on the animator whose id is tvAnimatorID plus A, B or C, chosen by
 * position. Afterwards it enables every Image under the animator registered as ShowImages.
 * Animators are found through all TVAnimationMasters in the scene, which are cached on the first
 * lookup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Mibeza.Utility;
using Mibeza.UI;
using Unity.Mathematics;
using DG.Tweening;

namespace Mibeza
{
    /// <summary>
    /// Reads the score of all three categories from the save state and animates the bars/particle vfx accordingly.
    /// Version 1.0: This script was written always expecting three categories.
    /// </summary>
    public class ReplayBarsBasedOnCategory : ScriptTarget
    {
        [Header("Animator references")]
        [SerializeField] private string tvAnimatorID = "FillLevel";
        [SerializeField] private string animationTriggerID;

        private TVAnimationMaster[] tvAnimationMasters;
        private ParticleSystem particleSystem;
        private RectTransform particleSystemRectTransform;
        private float particleParentWidth;

        /// <summary>
        /// Upper end of the raw score range; with min at its default of 0, a raw 5 gives a full
        /// bar.
        /// </summary>
        [SerializeField] public float max { get; private set; } = 5;
        [SerializeField] public float min { get; private set; }

        /// <summary>
        /// Last value written to each bar, so a repeated replay tweens from where the previous one
        /// stopped rather than from zero.
        /// </summary>
        private float[] currentValues = new float[3];
        [SerializeField] private string saveStateKey = "AAP_0_Conversation_Results";
        [SerializeField] private string targetName= "AAP_Bars";

        public override string GetName()
        {
            return targetName;
        }

        /// <summary>
        /// Only the exact string Replay does anything; other commands are ignored.
        /// </summary>
        public override void SetCommand(string command)
        {
            if (command == "Replay")
            {
                Replay();
            }
        }

        void Start()
        {
        }

        public void Replay()
        {
            string val = ScenarioManager.Instance.currentSession.GetState(saveStateKey);
            // Missing or empty state means no bar moves and the images stay hidden.
            if (val == null || val=="") return;

            string[] splitVal = val.Split(',');

            int[] vals = new int[splitVal.Length];

            for (int i = 0; i < vals.Length; i++)
            {
                // A non-integer entry makes int.Parse throw. Bars before it have already started,
                // but later bars and ShowImages are not reached.
                vals[i] = int.Parse(splitVal[i]);
                // The mapping is linear and unclamped: with min 0 and max 5, a raw 2 becomes 0.4
                // and a raw 6 becomes 1.2.
                float normalisedVal= math.remap(min, max, 0, 1, vals[i]);
                string thisID = "";

                // Position picks the suffix, so with the default tvAnimatorID the first value
                // drives FillLevelA.
                switch (i)
                {
                    case 0:
                       thisID = "A";
                        break;
                    case 1:
                        thisID = "B";
                        break;
                    case 2:
                        thisID = "C";
                        break;
                }
                AnimateFiller(i, thisID, normalisedVal, 0.5f);
            }
            ShowImages();
        }

        public void AnimateFiller(int scoreIndex, string category, float newValue, float duration = 0)
        {
            Animator animator = FindAnimator(tvAnimatorID + category);
            // The setter stores each tweened value back into currentValues and writes it to the
            // animator float named by animationTriggerID; OutQuint moves fast at first and slows
            // near the target.
            DOTween.To(() => this.currentValues[scoreIndex], x =>animator.SetFloat(animationTriggerID, this.currentValues[scoreIndex] = x), newValue, duration).SetEase(Ease.OutQuint).OnComplete(delegate ()
            {
                particleSystem?.Play();
            });        
        }

        public void ShowImages()
        {
            // Only the GameObject of the ShowImages animator is used; each of its direct children
            // must have an Image, which gets enabled.
            GameObject parent= FindAnimator("ShowImages")?.gameObject;
            if (parent != null)
            {
                for (int i = 0; i < parent.transform.childCount; i++)
                {
                    parent.transform.GetChild(i).GetComponent<Image>().enabled = true;
                }
            }
        }

        private Animator FindAnimator(string id)
        {
            if(tvAnimationMasters== null)
            {
                // Cached once, so masters created after the first lookup are never searched.
                tvAnimationMasters = FindObjectsOfType<TVAnimationMaster>();
            }

            foreach (TVAnimationMaster tvAnimationMaster in tvAnimationMasters)
            {
                foreach (Mibeza.UI.TVAnimator animator in tvAnimationMaster.tvAnimators)
                { 
                    for (int i=0; i< animator.animationData.Count; i++)
                    {
                        if (animator.animationData[i].id == id)
                        {
                            return animator.animationData[i].animator;
                        }
                    }
                }
            }

            return null;
        }
    }
}
