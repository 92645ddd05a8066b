/*
 * Drives an integer stepper in the UI. The plus and minus buttons move currentValue by
 * IncrementValue within MinValue and MaxValue, raise OnActualValueChanged with the new value, and
 * disable whichever button sits at its limit. The limits and step are read on each press and
 * button check, so they are set before Init, which also wires the button listeners. The caller
 * sets the shown text itself through UpdateDisplayText.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza
{
    public class PlusMinusValueController : MonoBehaviour
    {
        #region SerializeField

        [SerializeField]
        private TextMeshProUGUI showValueText;

        [SerializeField]
        private Button minusButton;

        [SerializeField]
        private Button plusButton;

        #endregion

        #region properties

        /// <summary>
        /// currentValue is clamped only on button presses, so Init can start it outside the range.
        /// </summary>
        public int currentValue;
        public int MaxValue
        {
            get => maxValue;
            set => maxValue = value;
        }

        public int MinValue
        {
            get => minValue;
            set => minValue = value;
        }
        public int IncrementValue
        {
            get => incrementValue;
            set => incrementValue = value;
        }

        [HideInInspector]
        public UnityEvent<int> OnActualValueChanged;

        #endregion

        #region Private Fields

        private int maxValue;
        private int minValue;
        private int incrementValue;


        #endregion

        #region Public Methods

        public void UpdateDisplayText(string text)
        {
            showValueText.text = text;
        }

        #endregion

        #region Private Methods

        private void ToggleControlButton(Button button, bool state)
        {
            button.interactable = state;
        }

        /// <param name="index"> Current index </param>
        private void CheckButtons(int index)
        {
            //if initial value is below min value the minus button should show as false

            if (index <= minValue)
            {
                ToggleControlButton(minusButton, false);
            }
            else
            {
                ToggleControlButton(minusButton, true);
            }


            //if initial value is above the max value the plus button should show as false
            if (index >= maxValue)
            {
                ToggleControlButton(plusButton, false);
            }
            else
            {
                ToggleControlButton(plusButton, true);
            }
        }
        #endregion

        /// <param name="value"> initial value </param>
        public void Init(int value)
        {
            // Raises OnActualValueChanged with the initial value, so listeners attached before
            // Init receive it.
            currentValue = value;
            SetUp();
            plusButton.onClick.AddListener(IncreaseValue);
            minusButton.onClick.AddListener(DecreaseValue);
        }

        private void IncreaseValue()
        {
            currentValue += incrementValue;
            // Example: min 0, max 10, step 3 at 9 gives 12, clamped to 10, after which the plus
            // button is disabled.
            currentValue = Mathf.Clamp(currentValue, minValue, maxValue);
            SetUp();
        }
        
        private void DecreaseValue()
        {
            currentValue -= incrementValue;
            currentValue = Mathf.Clamp(currentValue, minValue, maxValue);
            SetUp();
        }

        private void SetUp(bool triggerEvent = true)
        {
            if (triggerEvent)
            {
                // The event fires before the button states are refreshed.
                OnActualValueChanged?.Invoke(currentValue);
            }
            CheckButtons(currentValue);
        }
    }
}
