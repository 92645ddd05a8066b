/*
 * Pages through the children of a vertical ScrollRect with up and down buttons, tweening the
 * normalized scroll position with DOTween. Init, run on every enable, returns to the top, decides
 * whether scrolling is needed and derives the position step per element. Scroll and GoToItem move
 * firstVisibleElementIndex and the scroll position from it. UpdateButtonsStates then shows only
 * the usable buttons and enables only the BSButtons inside the visible window.
 */
using System.Collections.Generic;
using System;
using Mibeza.Utility;

using DG.Tweening;

using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Mibeza.UI
{
    public class ScrollPanelUI : MonoBehaviour
    {
        const float ScrollAnimationDuration = .5f;

        [SerializeField]
        [Header("Buttons")]
        private Button upButton;

        [SerializeField]
        private Button downButton;

        [Header("Scroll references")]
        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private Transform contentHolder;

        [FormerlySerializedAs("elementsPerPage")]
        [Tooltip("The amount of elements that are visible in the panel at the same time.")]
        [Header("Scroll settings")]
        [SerializeField]
        private int maxVisibleElements;

        [FormerlySerializedAs("elementsPerPageScroll")]
        [Tooltip("The amount of elements we want to scroll at once. Eg. if is set 1 less than the elementsPerPage, the same common element will be visible after the scroll.")]
        [SerializeField]
        private int scrollIncrement;

        /// <summary>
        /// Change in normalized position per element, 1 / (children - visible). For example, 10
        /// children with 4 visible give 1/6, so index 3 maps to 1 - 0.5 = 0.5.
        /// </summary>
        private float normalisedSliderIncrement;
        /// <summary>
        /// Index of the child at the top of the view. 0 is the top, matching normalized position 1.
        /// </summary>
        private int firstVisibleElementIndex;

        List<BSButton> bsButtons = new List<BSButton>();

        private void Awake()
        {
            upButton.onClick.AddListener(ScrollUp);
            downButton.onClick.AddListener(ScrollDown);
        }

        public void ScrollUp()
        {
            // Scroll subtracts its argument, so scrolling up lowers the index toward the top.
            Scroll(scrollIncrement);
        }

        public void ScrollDown()
        {
            Scroll(-scrollIncrement);
        }

        private void Scroll(int numElements)
        {
            // Keeps the index between 0 and the last index at which a full window of elements is
            // still visible.
            firstVisibleElementIndex = Mathf.Clamp(firstVisibleElementIndex - numElements, 0, contentHolder.childCount - maxVisibleElements);

            var targetNormalizedPosition = Mathf.Clamp01(1 - normalisedSliderIncrement * firstVisibleElementIndex);

            // Stops any running tween so a quick second click retargets the scroll instead of
            // leaving two tweens competing.
            scrollRect.DOKill();
            scrollRect.DOVerticalNormalizedPos(targetNormalizedPosition, ScrollAnimationDuration)
                .OnComplete(UpdateButtonsStates);
        }

        void UpdateButtonsStates()
        {
            int numElements = contentHolder.childCount;
            upButton.gameObject.SetActive(firstVisibleElementIndex > 0);
            downButton.gameObject.SetActive(numElements > firstVisibleElementIndex + maxVisibleElements);
            UpdateVRButtonColliders();
        }

        void UpdateVRButtonColliders()
        {
            try
            {
                for (int i = 0; i < bsButtons.Count; i++)
                {
                    // Only buttons inside the window stay enabled. For example, with index 2 and 4
                    // visible, buttons 2 to 5 are enabled.
                    bsButtons[i].enabled = i >= firstVisibleElementIndex && i < firstVisibleElementIndex + maxVisibleElements;
                }
            }
            catch (Exception e)
            {
                // Failures are logged with the current scenario, graph and step rather than
                // thrown.
                Debug.LogError($"{e}, Current module: {ScenarioManager.Instance.CurrentScenario.ID}, current graph: {StepSequencer.Instance.currentGraph.name}, current step: {StepSequencer.Instance.CurrentStep.name}");
            }
        }

        public void GoToItem(int index)
        {
            // Puts the item on the bottom line of the window. For example, index 7 with 4 visible
            // gives first index 4, showing items 4 to 7. The jump is instant, with no tween.
            firstVisibleElementIndex = index < maxVisibleElements ? 0 : index - maxVisibleElements + 1;
            scrollRect.verticalNormalizedPosition = 1 - normalisedSliderIncrement * firstVisibleElementIndex;
            UpdateButtonsStates();
        }

        void OnEnable()
        {
            Init();
        }

        public void Init()
        {
            // scroll to the top
            firstVisibleElementIndex = 0;
            int numElements = contentHolder.childCount;

            if (numElements > maxVisibleElements)
            {
                CacheVRButtons();
                scrollRect.enabled = true;
                scrollRect.verticalNormalizedPosition = 1f;
                // This branch only runs with more children than visible slots, so the divisor is
                // at least 1.
                normalisedSliderIncrement = 1f / (numElements - maxVisibleElements);
            }
            else
            {
                // When everything fits, scrolling is switched off and the cached button list is
                // left as it was.
                scrollRect.enabled = false;
            }

            UpdateButtonsStates();
        }

        void CacheVRButtons()
        {
            bsButtons = new List<BSButton>();

            for (int i = 0; i < contentHolder.childCount; i++)
            {
                bsButtons.Add(contentHolder.GetChild(i).GetComponent<BSButton>());
            }
        }
    }
}
