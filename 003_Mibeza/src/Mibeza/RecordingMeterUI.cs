/*
 * Shows the state of voice input: a mic level meter, a listening status with animated dots, an
 * error message, and a countdown. Awake reads the alternate-input setting and finds the IVUMeter.
 * Each Update works out whether speech recognition is usable from settings, the recognition
 * manager's state and microphone access, and calls UpdateStatusUI only when that flag changes.
 * UpdateVolumeLevel and UpdateProgressUI then redraw the meter and texts. The countdown runs from
 * StartTimer until StopTimer.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;

namespace Mibeza
{
    public class RecordingMeterUI : MonoBehaviour
    {
        /// <summary>
        /// Image whose fillAmount is set to the smoothed level, from 0 to at most 1.
        /// </summary>
        [FormerlySerializedAs("circularVU")]
        [SerializeField]
        private Image volumeMeter;

        /// <summary>
        /// Only its IVUMeter component is used; without one, levels are not sent to a VU meter.
        /// </summary>
        [Tooltip("Requires interface IVUMeter")]
        [SerializeField]
        private GameObject vuMeterUI = default;

        [SerializeField]
        private Animator animator;

        /// <summary>
        /// Divisor for the raw peak level: with 20, a peak of 10 gives 0.5.
        /// </summary>
        [SerializeField]
        private float senstivity = 20;

        /// <summary>
        /// Units per second that the meter falls; with 2 it drops from full to empty in half a
        /// second.
        /// </summary>
        [SerializeField]
        private float smoothness = 2;

        [SerializeField]
        private bool disableWhenSpeechRecognitionNotOk = true;

        [SerializeField]
        private string listeningLocalisationID = "listening";

        [SerializeField]
        private TextMeshProUGUI statusText;

        [SerializeField]
        private TextMeshProUGUI errorText;

        [SerializeField]
        private TextMeshProUGUI timerText;

        [SerializeField]
        private TextMeshProUGUI remainingTimeText;

        /// <summary>
        /// Seconds left at or below which the countdown text appears.
        /// </summary>
        [SerializeField]
        private float warningTime = 30;

        /// <summary>
        /// Seconds per cycle of the animated dots.
        /// </summary>
        [SerializeField]
        private float rate = 3;

        [SerializeField]
        private int maxDots = 3;

        /// <summary>
        /// Replaced by StartTimer; 240 is only the value before the first call.
        /// </summary>
        private float maxTime = 240;

        /// <summary>
        /// Starts as true unless alternate input is on, so OnEnable clears the error text before
        /// the first Update.
        /// </summary>
        private bool speechRecognitionOk;

        private float volumeLevel;
        /// <summary>
        /// Parameter IDs are hashed once so the animator calls in each frame avoid string lookups.
        /// </summary>
        private readonly int errorState = Animator.StringToHash("error");
        private readonly int recordingState = Animator.StringToHash("recording");
        private readonly int notAllowedState = Animator.StringToHash("notAllowed");
        private const float segments = 5f;
        private float currentTime;
        private bool timing;
        
        private AzureSpeechRecognitionManager speechRecognitionManager;
        private IVUMeter vuMeter;
        private bool isVoiceAlternateInputTurnedOn;
        private bool animatorErrorState;
        private bool animatorNotAllowedState;
        private bool listeningState;

        public void Awake()
        {
            isVoiceAlternateInputTurnedOn = ConfigManager.GetBool("voiceAlternativeInput", false);
            speechRecognitionManager = Utility.Singleton<AzureSpeechRecognitionManager>.Instance;
            speechRecognitionOk = !isVoiceAlternateInputTurnedOn;
            vuMeter = vuMeterUI.GetComponent<IVUMeter>();
            if (vuMeter == null)
            {
                Debug.LogError("VUMeter requires an interface IVUMeter");
                return;
            }
        }

        public void OnEnable()
        {
            volumeLevel = 0;
            currentTime = 0;
            UpdateStatusUI();
        }

        /// <summary>
        /// Resets the elapsed time, so each call starts a new countdown from the given length.
        /// </summary>
        public void StartTimer(float maxTime)
        {
            this.maxTime = maxTime;
            currentTime = 0;
            timing = true;
        }

        /// <summary>
        /// Keeps currentTime, so remainingTimeText keeps showing the time at which the timer
        /// stopped.
        /// </summary>
        public void StopTimer()
        {
            timing = false;
        }

        private string AnimatedDots()
        {
            var s = "";
            // Gives 0 to maxDots dots over each rate-second cycle: with rate 3, maxDots 3 and
            // Time.time 7, Repeat gives 1, 1/3 × 4 = 1.33, so one dot.
            var dotCount = Mathf.FloorToInt(Mathf.Repeat(Time.time, rate) / rate * (maxDots + 1));
            for (var i = 0; i < dotCount; i++)
            {
                s += " .";
            }

            return s;
        }

        public void RetryButtonClick()
        {
            // Restarts listening only when recognition is not usable and the manager reports
            // Error; other failures, such as missing microphone permission, are left as they are.
            if (!speechRecognitionOk && speechRecognitionManager.State == AzureSpeechRecognitionManager.ListeningState.Error)
            {
                BSLogger.Log("Attempting to restart voice service", BSLogger.LogClassification.Info);
                speechRecognitionManager?.StartListening();
            }
        }

        public void UpdateStatusUI()
        {
            // The error messages are checked in priority order: voice not allowed, alternate
            // input, no internet, microphone, then unknown.
            if (!speechRecognitionOk || isVoiceAlternateInputTurnedOn)
            {
                if (errorText)
                {
                    if (!AppSettings.VoiceRecognitionAllowed)
                    {
                        errorText.text = Localisation.GetText("voiceNotAllowed");
                    }
                    else if (isVoiceAlternateInputTurnedOn)
                    {
                        errorText.text = Localisation.GetText("voiceAlternateInput");
                    }
                    else if(!AppSettings.Features.Internet)
                    {
                        errorText.text = Localisation.GetText("voiceErrorInternet");
                    }
                    else if (!Application.HasUserAuthorization(UserAuthorization.Microphone) ||
                             Utility.Singleton<Utility.BSMicrophone>.Instance.HasMicrophoneAccessError())
                    {
                        errorText.text = Localisation.GetText("voiceErrorMicrophone");
                    }
                    else
                    {
                        errorText.text = Localisation.GetText("voiceErrorUnknown");
                    }
                }
            }
            else if (errorText)
            {
                errorText.text = "";
            }
            
            //Animator.
            animatorErrorState = !speechRecognitionOk || isVoiceAlternateInputTurnedOn;
            // The not-allowed state depends on feature availability rather than
            // speechRecognitionOk, so the animator can show error and not-allowed at the same
            // time.
            animatorNotAllowedState = !AppSettings.Features.VoiceAvailable || isVoiceAlternateInputTurnedOn;
            
            animator.SetBool(errorState, animatorErrorState);
            animator.SetBool(notAllowedState, animatorNotAllowedState);
        }

        private void Update()
        {
            // With alternate input on, the recording state is forced off and the status is
            // refreshed each frame; the meter and timer are not updated.
            if (isVoiceAlternateInputTurnedOn)
            {
                animator.SetBool(recordingState, !isVoiceAlternateInputTurnedOn);
                UpdateStatusUI();
                return;
            }
            
            var microphoneAuth = Application.HasUserAuthorization(UserAuthorization.Microphone);
            var newSpeechRecognitionOk =
                (!isVoiceAlternateInputTurnedOn) && AppSettings.Features.VoiceAvailable &&
                speechRecognitionManager.State == AzureSpeechRecognitionManager.ListeningState.Listening &&
                microphoneAuth && !Utility.Singleton<Utility.BSMicrophone>.Instance.HasMicrophoneAccessError();
            
            // Refreshes the status only when the flag changes, which avoids localisation lookups
            // every frame.
            if (newSpeechRecognitionOk != speechRecognitionOk)
            {
                speechRecognitionOk = newSpeechRecognitionOk;
                UpdateStatusUI();
            }

            if (speechRecognitionOk)
            {
                animator.SetBool(recordingState, speechRecognitionManager.State == AzureSpeechRecognitionManager.ListeningState.Listening);
            }

            UpdateVolumeLevel();
            UpdateProgressUI();
          
            // Time advances after the UI is drawn, so the countdown shows the time as of the
            // previous frame.
            if(timing)
                currentTime += Time.deltaTime;
        }

        /// <summary>
        /// When true, the meter is fed 0 and decays to empty.
        /// </summary>
        private bool RecordingLevelVisualDisable =>
            disableWhenSpeechRecognitionNotOk && !speechRecognitionOk;

        private void UpdateVolumeLevel()
        {
            var micLevel = RecordingLevelVisualDisable
                ? 0
                : Utility.Singleton<Utility.BSMicrophone>.Instance.PeakMicLevel / senstivity;

            // if we're seeing a peak add that as a precentage of time since we have a peak smoothly dropping the rest
            if (micLevel > volumeLevel)
            {
                volumeLevel = Mathf.Min(micLevel, 1.0f);
            }
            else
            {
                volumeLevel = Mathf.MoveTowards(volumeLevel, micLevel, smoothness * Time.deltaTime);
            }

            if (volumeMeter)
            {
                volumeMeter.fillAmount = volumeLevel;
            }

            vuMeter?.SetLevel(volumeLevel);
        }

        private void UpdateProgressUI()
        {
            if (timerText != null)
            {
                var timeLeft = maxTime - currentTime;
                // Shown only while timing with 0 < time left ≤ warningTime: maxTime 240 and
                // currentTime 215.3 leave 24.7, shown as 25 seconds.
                if(timing && timeLeft <= warningTime && timeLeft > 0)
                {
                    timerText.gameObject.SetActive(true);
                    var text = Localisation.GetText("voiceTimerText");
                    var replace = Mathf.CeilToInt(maxTime - currentTime).ToString();
                    timerText.text = text.Replace("{seconds}", replace);
                }
                else
                {
                    timerText?.gameObject.SetActive(false);
                }
            } 
              
            if(remainingTimeText)
            {
                // The same 24.7 seconds is shown as 00:24.
                var time = TimeSpan.FromSeconds(maxTime - currentTime);
                remainingTimeText.text = time.ToString("mm':'ss");
            }
            
            // The listening text and dots show only while recognition is usable; otherwise the
            // text is blanked.
            if (statusText && speechRecognitionOk)
                statusText.text = Localisation.GetText(listeningLocalisationID) + AnimatedDots();
            else if (statusText)
                statusText.text = "";
        }
    }
}
