/*
 * Binds a plus/minus control to the captions font size percentage. Start reads the persisted
 * multiplier, configures the control's 100–200 range in steps of 25, and subscribes to its value
 * changes. Each change is written to the persistent config layer, saved immediately, shown as a
 * percentage and rebroadcast to listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Mibeza
{
    public class CaptionsFontSizeController : MonoBehaviour
    {
        [SerializeField] private PlusMinusValueController plusMinusController;

        /// <summary>
        /// Holds the current percentage, e.g. 125 after one step up from 100.
        /// </summary>
        private int captionsFontSizeMultiplier;
        
        [HideInInspector] public UnityEvent<int> OnCaptionsFontSizeMultiplierChanged;
        
        private void Start()
        {
            captionsFontSizeMultiplier = GetCurrentFontSizeMultiplierConfig();
            InitialisePlusMinusValueController();
            ListenToPlusMinusButtons();
        }

        private int GetCurrentFontSizeMultiplierConfig()
        {
            // Defaults to 100 percent when unset; the float is truncated to int.
            return (int) ConfigManager.GetNumber("captionsFontSizeMultiplier", 100f);
        }

        private void ListenToPlusMinusButtons()
        {
            plusMinusController.OnActualValueChanged.AddListener(UpdateCaptionsFontSizeMultiplier);
        }
        
        private void UpdateCaptionsFontSizeMultiplier(int plusMinusControllerValue)
        {
            captionsFontSizeMultiplier = plusMinusControllerValue;
            ConfigManager.SetNumber("captionsFontSizeMultiplier", captionsFontSizeMultiplier, ConfigManager.Layer.Persistent, true);
            // Saved at once, so the new size persists without a separate save step.
            ConfigManager.SavePersistent();
            
            plusMinusController.UpdateDisplayText($"{captionsFontSizeMultiplier}%");
            OnCaptionsFontSizeMultiplierChanged?.Invoke(captionsFontSizeMultiplier);
        }

        private void InitialisePlusMinusValueController()
        {
            plusMinusController.MaxValue = 200;
            plusMinusController.MinValue = 100;
            plusMinusController.IncrementValue = 25;
            plusMinusController.UpdateDisplayText($"{captionsFontSizeMultiplier}%");
            plusMinusController.Init(captionsFontSizeMultiplier);
        }
    }
}
