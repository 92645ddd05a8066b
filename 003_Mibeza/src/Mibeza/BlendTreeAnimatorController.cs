/*
 * Drives one float parameter of an Animator found among the TV animators, moving it in steps when
 * conversation answers arrive and optionally easing it back to zero when a new dialog opens. Start
 * subscribes both handlers and derives stepLength from blendRange and steps. Each handler looks up
 * and caches the Animator, then starts DOTween tweens whose setter writes the shared currentValue
 * field and the animator parameter together. Cumulative mode adds each answer's step to the
 * current value. SingleAnswer mode jumps to a position set only by the latest answer.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Mibeza.UI;

namespace Mibeza {
    public class BlendTreeAnimatorController : ConversationAddon {
        [SerializeField] private List<CategoryValueChanges> categoryValueChanges = new List<CategoryValueChanges>();
        [SerializeField] private int currentValueMin = -1, currentValueMax = 1; 
        [SerializeField] private CursorAnimationMode cursorAnimationMode;
        private int prevAnswerValue;
        [SerializeField] private int steps;
        [SerializeField] private BlendRange blendRange;
        [SerializeField] private string tvAnimatorId;
        [SerializeField] private bool returnToCentreOnNewDialog;
        private float stepLength;
        private float currentValue;
        private Animator animator;

        [System.Serializable]
        class BlendRange
        {
            public float min;
            public float max;
        }

        enum CursorAnimationMode
        {
            Cumulative,
            SingleAnswer
        }

        void Start() {
            conversationSequence.onAnswerGiven += UpdateBlendTree;
            conversationSequence.onNewDialog += OnNewDialog;
            // Width of one answer step, e.g. min -1, max 1, steps 4 gives 0.5.
            stepLength = (blendRange.max - blendRange.min) / steps;
            currentValue = 0;
        }

        /// <summary>
        /// Unsubscribing stops the sequence from calling handlers on a destroyed component.
        /// </summary>
        private void OnDestroy() {
            conversationSequence.onAnswerGiven -= UpdateBlendTree;
            conversationSequence.onNewDialog -= OnNewDialog;
        }

        void UpdateBlendTree(string userAnswerCategory, string questionId, bool asnweredCorrectly) {
            animator = FindAnimator();
            if (animator == null) return;
            switch (cursorAnimationMode)
            {
                case CursorAnimationMode.Cumulative:
                    foreach (CategoryValueChanges categoryData in categoryValueChanges)
                    {
                        if (userAnswerCategory == categoryData.category)
                        {
                            if (categoryData.valueChange == 0)
                            {
                                // A zero change gives a nudge instead of a move: +0.1, -0.2, then
                                // +0.1 of a step. Each later target is computed only when the
                                // previous tween completes, so the value ends near where it
                                // started.
                                DOTween.To(() => currentValue, x => animator.SetFloat(tvAnimatorId, currentValue = x), currentValue + stepLength * 0.1f, 0.2f).OnComplete(() =>
                                    DOTween.To(() => currentValue, x => animator.SetFloat(tvAnimatorId, currentValue = x), currentValue + stepLength * -0.2f, 0.4f).OnComplete(() =>
                                        DOTween.To(() => currentValue, x => animator.SetFloat(tvAnimatorId, currentValue = x), currentValue + stepLength * 0.1f, 0.2f).SetEase(Ease.OutExpo)));
                            }
                            else
                            {
                                // Relative move: with stepLength 0.5 and valueChange 2, the value
                                // tweens from its current value to 1.0 higher over one second.
                                DOTween.To(() => currentValue, x => animator.SetFloat(tvAnimatorId, currentValue = x), currentValue + stepLength * categoryData.valueChange, 1.0f).SetEase(Ease.OutBounce);
                            }
                        }
                    }
                    break;

                case CursorAnimationMode.SingleAnswer:
                    foreach (CategoryValueChanges categoryData in categoryValueChanges)
                    {
                        if (userAnswerCategory == categoryData.category)
                        {
                            if (categoryData.valueChange == prevAnswerValue)
                            {
                                // Points the nudge toward zero: a positive value nudges down, zero
                                // or negative nudges up.
                                int pointerDirection = currentValue > 0 ? -1 : 1;
                                // Repeating the last answer nudges the value and settles it back.
                                // For example, with stepLength 0.5, prevAnswerValue 2 and value
                                // 1.0, it goes to 0.9, then to 1.0.
                                DOTween.To(() => currentValue, x => animator.SetFloat(tvAnimatorId, currentValue = x), stepLength * prevAnswerValue + stepLength * 0.2f * pointerDirection, 0.45f).OnComplete(() =>
                                    DOTween.To(() => currentValue, x => animator.SetFloat(tvAnimatorId, currentValue = x), stepLength * prevAnswerValue + stepLength * 0 * -pointerDirection, 0.45f).SetEase(Ease.OutBounce));
                            }
                            else
                            {
                                // Absolute target: the position depends only on this answer's
                                // valueChange, not on earlier answers. prevAnswerValue starts at
                                // 0, so a first answer with change 0 takes the nudge branch.
                                DOTween.To(() => currentValue, x => animator.SetFloat(tvAnimatorId, currentValue = x), stepLength * categoryData.valueChange, 2.0f).SetEase(Ease.OutBounce);
                            }

                            currentValue = Mathf.Clamp(currentValue, currentValueMin, currentValueMax);
                            // Remembered so the next answer with the same change nudges instead of
                            // moving.
                            prevAnswerValue = categoryData.valueChange;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        void OnNewDialog() {
            animator = FindAnimator();
            if (animator == null) return;
            if (returnToCentreOnNewDialog)
            {
                // Targets zero whatever mode is set. Later Cumulative steps then build from the
                // centre.
                DOTween.To(() => currentValue, x => animator.SetFloat(tvAnimatorId, currentValue = x), 0, 1.0f).SetEase(Ease.OutBounce);
            }
        }

        Animator FindAnimator() {
            // Unity's Object bool check also treats a destroyed Animator as missing, which forces
            // a fresh search.
            if (animator) {
                return animator;
            }
            TVAnimationMaster tvAnimationMaster = GameObject.FindObjectOfType<TVAnimationMaster>();
            // Returns the Animator of the first animationData entry, across all TV animators,
            // whose id equals tvAnimatorId. Returns null if none matches.
            foreach (TVAnimator tva in tvAnimationMaster.tvAnimators) {
                for (int i = 0; i < tva.animationData.Count; i++) {
                    if (tva.animationData[i].id == tvAnimatorId) {
                        return tva.animationData[i].animator;
                    }
                }
            }
            return null;
        }
    }
}
