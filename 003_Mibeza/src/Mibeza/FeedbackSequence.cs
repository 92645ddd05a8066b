/*
 * Runs a feedback question as a dialog. TimelineCR first calls Init, which fills the question and
 * header from localisation keys under feedback/{ID}/ and spawns one toggle per option ID. It then
 * waits for the dialog to finish. While the dialog runs, each toggle change goes through
 * TriggerToggle, which keeps to single selection when multi-selection is off, refreshes the
 * animator state and re-evaluates Submit. Afterwards, the checked options are collected in spawn
 * order, serialised to JSON with the question, and posted as a Feedbacked reporting event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Content;
using Mibeza.UI;
using Mibeza.Utility;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza
{
    public class FeedbackSequence : Sequence
    {
        [ReadOnly] public Feedback feedbackSetup;
        public DialogUI dialogUI;
        [Header("UI references")]
        public GameObject optionButtonPrefab;
        public Transform optionsHolder;
        public TextMeshProUGUI questionText;
        public TextMeshProUGUI headerText;
        [SerializeField] Button submitButton;

        /// <summary>
        /// Created by Init and null before it, which is why UpdateSubmitButtonState uses a
        /// null-conditional check.
        /// </summary>
        private List<FeedbackSelectedOption> spawnedOptions;
        private class FeedbackSelectedOption
        {
            public string optionID;
            public string optionText;
            public Toggle toggle;

            public FeedbackSelectedOption(string optionID, string optionText, Toggle toggle)
            {
                this.optionID = optionID;
                this.optionText = optionText;
                this.toggle = toggle;
            }
        }

        private void Init()
        {
            // Submit reports option 0 to the dialog, which lets RunCR in TimelineCR finish. Each
            // call to Init adds this listener again.
            submitButton.onClick.AddListener(() => dialogUI.ButtonClicked(0));

            // populate texts
            string localisationPrefix = $"feedback/{feedbackSetup.ID}/";
            questionText.text = Localisation.GetText(localisationPrefix + "question");
            headerText.text   = Localisation.GetText(localisationPrefix + "header");

            // populate options - spawn buttons
            spawnedOptions = new List<FeedbackSelectedOption>();
            foreach (string optionID in feedbackSetup.optionsIDs)
            {
                GameObject optionButtonGO = Instantiate(optionButtonPrefab, optionsHolder);
                Toggle toggle = optionButtonGO.GetComponent<Toggle>();
                string optionText = Localisation.GetText(localisationPrefix + optionID);

                toggle.GetComponentInChildren<TextMeshProUGUI>().text = optionText;
                toggle.name = optionID;
                // The new value is ignored because TriggerToggle reads isOn from the toggle
                // itself. The lambda captures this iteration's toggle, since foreach gives a fresh
                // variable on every pass.
                toggle.onValueChanged.AddListener(_ => TriggerToggle(toggle));

                spawnedOptions.Add(
                    new FeedbackSelectedOption(
                        optionID,
                        optionText,
                        toggle
                    )
                );
            }

            // Runs before any toggle is touched, so Submit starts disabled unless empty feedback
            // is allowed.
            UpdateSubmitButtonState();
        }

        private void TriggerToggle(Toggle toggle)
        {
            if (!feedbackSetup.allowMultiSelection)
            {
                foreach (FeedbackSelectedOption option in spawnedOptions)
                {
                    Toggle toggleButton = option.toggle;
                    if (toggleButton != toggle && toggleButton.isOn)
                    {
                        // SetIsOnWithoutNotify avoids re-entering TriggerToggle for the toggles
                        // being cleared, so their animation is refreshed here by hand. Example:
                        // with B on and A clicked, B is turned off and A stays on.
                        toggleButton.SetIsOnWithoutNotify(false);
                        UpdateToggleAnimation(toggleButton);
                    }
                }
            }
    
            UpdateToggleAnimation(toggle);
            UpdateSubmitButtonState();
        }

        private void UpdateToggleAnimation(Toggle toggle)
        {
            // update animation - hacky
            Animator anim = toggle.GetComponent<Animator>();
            anim.SetTrigger(toggle.isOn ? "toggleOn" : "toggleOff");
            anim.SetBool("isOn", toggle.isOn);
        }

        private void UpdateSubmitButtonState()
        {
            // Enabled when empty feedback is allowed or at least one toggle is on. The comparison
            // with true turns a null list into false.
            submitButton.interactable = feedbackSetup.allowEmptyFeedback
                                     || spawnedOptions?.Any(p => p.toggle.isOn) == true;
        }
        
        protected override IEnumerator TimelineCR()
        {
            Init();
            yield return dialogUI.RunCR();
            AppSettings.HardPauseAllowed = false;

            List<ReportingEvents.FeedbackedResponse> selectedOptions = new List<ReportingEvents.FeedbackedResponse>();
            foreach (FeedbackSelectedOption optionButton in spawnedOptions)
            {
                if (optionButton.toggle.isOn)
                {
                    selectedOptions.Add(
                        new ReportingEvents.FeedbackedResponse()
                        {
                            optionID = optionButton.optionID,
                            optionText = optionButton.optionText
                        }
                    );
                }
            }

            // The question text is looked up again from localisation rather than read from the
            // label. The responses array is empty when nothing was checked.
            string payload = JsonConvert.SerializeObject(
                new ReportingEvents.FeedbackedEvent()
                {
                    questionID = feedbackSetup.ID,
                    questionText = Localisation.GetText($"feedback/{feedbackSetup.ID}/question"),
                    responses = selectedOptions.ToArray()
                }
            );
            
            // The completion callback does nothing and the call is not yielded, so the sequence
            // ends without waiting for the post.
            ReportingManager.Handler.PostEvent(
                ReportingEvents.Verbs.Feedbacked,
                feedbackSetup.ID,
                payload,
                null,
                _ => { }
            );
        }
    }
}
