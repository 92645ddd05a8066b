/*
 * Runs the record button of a recording step as a small state machine that other code follows
 * through onStateChange. Setup prepares the button label and wires a click handler. The first
 * click starts a countdown coroutine that ends in the Recording state, and a later click moves
 * Recording to Stopped. SkipRecording, StopRecording and the two Override methods let outside code
 * set the state directly. Every transition goes through ChangeState, so listeners see each change,
 * including the Wait state set by Setup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Mibeza
{
    public class RecordingControlPanel : MonoBehaviour
    {
        public enum States
        {
            Wait,
            Countdown,
            Recording,
            Stopped,
            Skipped
        }


        /// <summary>
        /// Counted in whole seconds, since CountdownCR shows each remaining value for one second.
        /// </summary>
        [TooltipAttribute("Amount of time after clicking before")]
        [SerializeField] private int countdownTime = 3;

        [SerializeField] private Button toggleButtonUI;
        [SerializeField] private GameObject countdownUI;
        [SerializeField] private string startRecordingTextID = "startRecording";
        [SerializeField] private string stopRecordingTextID = "stopRecording";

        public RecordingMeterUI recordingMeter;
        public TextMeshProUGUI instructionText;

        private States currentState;
        /// <summary>
        /// Tracks the button's on/off toggle, which can differ from the state. For example, it
        /// becomes true on click while the state is still Countdown.
        /// </summary>
        private bool isRecording;

        public States State
        {
            get { return currentState; }
        }

        /// <summary>
        /// Raised after currentState is updated, so handlers that read State see the new value.
        /// </summary>
        public event System.Action<States> onStateChange; //notify progression system

        private void ChangeState(States newState)
        {
            currentState = newState;
            onStateChange?.Invoke(newState);
        }
       

        public void SkipRecording()
        {
            ChangeState(States.Skipped);
        }

        public void StopRecording()
        {
            ChangeState(States.Stopped);
        }

        public void SetInstructions(string textID)
        {
            instructionText.text = Localisation.GetText(textID);
        }

        public void OverrideStateToRecording()
        {
            isRecording = true;
            ChangeState(States.Recording);
            SetToggleButtonToRecordingState(true);
        }

        public void OverrideStateToStopped()
        {
            ChangeState(States.Stopped);
        }

        /// <summary>
        /// With countdownTime 3, the label shows 3, 2 and 1 a second apart and is then hidden; with
        /// 0 or less, the loop does not run. Recording is raised at the end of a frame after the
        /// button switches, so listeners receive it after the label has changed.
        /// </summary>
        IEnumerator CountdownCR(bool skipCountdown)
        {
            ChangeState(States.Countdown);

            if (!skipCountdown)
            {
                int count = countdownTime;
                var tmp = countdownUI.GetComponentInChildren<TextMeshProUGUI>();
                countdownUI.SetActive(true);

                while (count > 0)
                {
                    tmp.text = count.ToString();
                    yield return new WaitForSeconds(1);
                    count--;
                }
                countdownUI.SetActive(false);
            }

            SetToggleButtonToRecordingState(true);
            yield return new WaitForEndOfFrame();
            ChangeState(States.Recording);
        }


        public void Setup(bool immediateRecordingStart, bool hideRecordingButton, bool skipCountdown)
        {
            // Init sets the label first and Wait follows, so the state does not show an immediate
            // start.
            Init(immediateRecordingStart);

            ChangeState(States.Wait);

            if (hideRecordingButton)
            {
                toggleButtonUI.gameObject.SetActive(false);
                // With the button hidden, the child VerticalLayoutGroup is enabled to lay out the
                // remaining children.
                GetComponentInChildren<VerticalLayoutGroup>().enabled = true;
            }

            toggleButtonUI.onClick.AddListener(() =>
            {
                // Clicks during the countdown are ignored, so a second countdown coroutine cannot
                // start.
                if (currentState == States.Countdown)
                    return;

                // After an immediate start, isRecording is already true, so the first click takes
                // the off branch. With the state still Wait, that click changes only the flag.
                isRecording = !isRecording;

                if (isRecording)
                {
                    StartCoroutine(CountdownCR(skipCountdown));
                    SetToggleButtonToRecordingState(isRecording);
                }
                else
                {
                    // Only a running recording can be stopped from the button. From any other
                    // state, the click just flips the flag.
                    if (currentState == States.Recording)
                        ChangeState(States.Stopped);
                }
            });
        }

        private void Init(bool immediateRecordingStart)
        {
            if (immediateRecordingStart)
            {
                isRecording = true;
                SetToggleButtonToRecordingState(true);
            }
            else
            {
                isRecording = false;
                SetToggleButtonToRecordingState(false);
            }
            countdownUI.SetActive(false);
        }

        /// <summary>
        /// True shows the stop label and fires the Animator's Alt trigger, while false shows the
        /// start label and fires Normal. The button needs both an Animator and a TextMeshProUGUI
        /// child.
        /// </summary>
        void SetToggleButtonToRecordingState(bool state)
        {
            var animator = toggleButtonUI.GetComponent<Animator>();
            if (state)
            {
                animator.SetTrigger("Alt");
                toggleButtonUI.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = Localisation.GetText(stopRecordingTextID);
            }
            else
            {
                toggleButtonUI.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = Localisation.GetText(startRecordingTextID);
                animator.SetTrigger("Normal");
            }

        }
	}
}
