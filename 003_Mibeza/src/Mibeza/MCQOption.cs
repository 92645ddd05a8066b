/*
 * View for one multiple-choice option, holding its answer ID, its quiz points, its label, a tick
 * image and an Animator. AnimateToMCQoptionUIstate fires a trigger named after the enum value, so
 * the Animator needs triggers named Normal, Selected, Correct and Wrong.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Mibeza
{
    public class MCQOption : MonoBehaviour
    {
        public enum MCQOptionUIState
        {
            Normal,
            Selected,
            Correct,
            Wrong
        }

        public int quizOptionPoints;
        public string answerID;

        [SerializeField] private TMP_Text optionsText;
        [SerializeField] private Image tick;
        [SerializeField] private bool selectedState = false;
        [SerializeField] private Animator animator;
        /// <summary>
        /// IsSelected only stores this flag and changes no visuals; visual changes go through
        /// ShowTick and the animator.
        /// </summary>
        [SerializeField] private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set => isSelected = value;
        }

        public void PopulateOptionText(string optionText)
        {
            optionsText.text = optionText;
        }

        public void ShowTick(bool showTick)
        {
            tick.enabled = showTick;
        }

        public void AnimateToMCQoptionUIstate(MCQOptionUIState newState)
        {
            animator.SetTrigger(newState.ToString());
        }
    }
}
