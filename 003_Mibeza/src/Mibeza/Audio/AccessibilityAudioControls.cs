/*
 * Binds one mixer group's volume to a plus/minus control. Awake caches the AudioController. Start
 * reads the saved percentage for the group, applies it to the mixer, sets up the control and then
 * subscribes to its changes. Each later change is written back to config, applied to the mixer and
 * shown as a percentage label. GetAndSetVolume is public, so calling it again resyncs the group's
 * mixer volume from config.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Mibeza.Audio
{
    public class AccessibilityAudioControls : MonoBehaviour
    {
        [SerializeField] private Mixer.Group audioGroupToControl;
        [SerializeField] private PlusMinusValueController plusMinusController;
        private string[] buttonLabels = new string[] { "0%", "25%", "50%", "75%", "100%" };
        private int currentVolumeForGroup;

        private AudioController audioControllerInstance;

        private void Awake()
        {
            audioControllerInstance = AudioController.Instance;
        }

        private void Start()
        {
            GetAndSetVolume();
            InitialisePlusMinusValueController();
            ListenToPlusMinusButtons();
        }

        public void GetAndSetVolume()
        {
            currentVolumeForGroup = GetCurrentVolumeForGroupFromConfig();
            AudioController.Instance.mixer.SetVolume(audioGroupToControl, currentVolumeForGroup);
        }

        private int GetCurrentVolumeForGroupFromConfig()
        {
            // Environmental, Voices and UI each read their own config key, and UI reads SFXVolume.
            // Any other group gets 100 without reading config.
            switch(audioGroupToControl)
            {
                case Mixer.Group.Environmental:
                    return (int)ConfigManager.GetNumber("EnvironmentVolume", defaultValue: 100);
                case Mixer.Group.Voices:
                    return (int)ConfigManager.GetNumber("VoicesVolume", defaultValue: 100);
                case Mixer.Group.UI:
                    return (int)ConfigManager.GetNumber("SFXVolume", defaultValue: 100);
                default:
                    return 100;
            }
        }

        private void InitialisePlusMinusValueController()
        {
            // The range is 0 to 100 in steps of 25, so from a saved 50 the buttons reach 25 or 75.
            // A saved value off that grid, such as 60, is passed to Init unchanged.
            plusMinusController.MaxValue = 100;
            plusMinusController.MinValue = 0;
            plusMinusController.IncrementValue = 25;
            plusMinusController.UpdateDisplayText(string.Format("{0}%", currentVolumeForGroup));
            plusMinusController.Init(currentVolumeForGroup);
        }

        private void ListenToPlusMinusButtons()
        {
            plusMinusController.OnActualValueChanged.AddListener(UpdateVolumeValue);
        }

        private void UpdateVolumeValue(int volume)
        {
            currentVolumeForGroup = volume;
            audioControllerInstance.mixer.SetConfigVolumeForGroup(audioGroupToControl, currentVolumeForGroup);
            audioControllerInstance.mixer.SetVolume(audioGroupToControl, currentVolumeForGroup);
            plusMinusController.UpdateDisplayText(string.Format("{0}%", currentVolumeForGroup));
        }
    }
}
