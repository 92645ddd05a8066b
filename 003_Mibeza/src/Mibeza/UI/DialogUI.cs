using DG.Tweening;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using Mibeza.VR;
using Mibeza.Audio;
using Mibeza.Utility;
using Mibeza.UI;

namespace Mibeza.UI
{
    /// <summary>
    /// Concrete implementation of a simple pop-up user interface element. This type of pop-up contains
    /// a title, a body of text and up to 3 options (with appropriate text). The pop-up can operate in
    /// a 'forced selection' mode, where it will not go away until a user has selected an option, or
    /// the user can dismiss it with a click away
    /// </summary>
    public class DialogUI : PopupUI, IReturnsSelection<string>
    {
        private bool running = false;
        private bool interrupted = false;

        public const int NoSelection = -1;

        public Action<string> onSelection;
        public Action onComplete;

        public bool Running { get => running; }
        public bool Interrupted { get => interrupted; set => interrupted = value; }
        public int SelectedOption { get => selectedOption; }

        private void SetButton(string buttonName, string buttonText)
        {
            var button = Scenegraph.FindInChildren(transform, buttonName);
            if (button)
            {
                if (!string.IsNullOrEmpty(buttonText))
                {
                    button.GetComponentInChildren<TextMeshProUGUI>().text = buttonText;
                    button.gameObject.SetActive(true);
                }
                else
                {
                    button.gameObject.SetActive(false);
                }
            }
        }

        public bool SelectionMade { get => selectedOption != NoSelection; }
        protected int selectedOption = NoSelection;
        private bool stopped = false;
        [NonSerialized] public bool clickToContinue = false;

        /// <summary>
        /// Populates a dialog, but using the text from the language system at time of calling, if the
        /// language is changed at runtime pice must be re-populated
        /// </summary>
        public void PopulateWithLocalisationIDs(string titleID, string descriptionID, string button1ID = "", string button2ID = null, string button3ID = null)
        {
            // Missing IDs map to "" for text fields but to null for buttons, so an absent button
            // ID hides that button rather than triggering click-to-continue.
            string title = string.IsNullOrEmpty(titleID) ? "" : Localisation.GetRawText(titleID);
            string description = string.IsNullOrEmpty(descriptionID) ? "" : Localisation.GetRawText(descriptionID);
            string button1 = string.IsNullOrEmpty(button1ID) ? null : Localisation.GetRawText(button1ID);
            string button2 = string.IsNullOrEmpty(button2ID) ? null : Localisation.GetRawText(button2ID);
            string button3 = string.IsNullOrEmpty(button3ID) ? null : Localisation.GetRawText(button3ID);

            Populate(title, description, button1, button2, button3);
        }

        public void Populate(string title, string description, string button1 = "", string button2 = null, string button3 = null)
        {
            TextUtils.SetText(gameObject, "Title", title);
            TextUtils.SetText(gameObject, "Description", TextUtils.FormatLinks(description));

            SetButton("Button1", button1);
            SetButton("Button2", button2);
            SetButton("Button3", button3);

            // Only an empty string for the first button turns on click-to-continue; a null first
            // button hides it but still waits for a selection, so RunCR would block until
            // ButtonClicked is called.
            clickToContinue = button1 == "";

            ForceRefreshUIWindow();
        }

        public GameObject GetButton(int index)
        {
            return Scenegraph.FindInChildren(transform, "Button" + index).gameObject;
        }

        public override void Show(Action onComplete = null)
        {
            selectedOption = NoSelection;
            base.Show(onComplete);
        }


        public override IEnumerator ShowCR()
        {
            if (clickToContinue)
            {
                // The transparent full-panel Image and Button make the whole dialog a click
                // target, so clicking anywhere on it counts as continuing.
                UnityEngine.UI.Image image = gameObject.GetComponent<UnityEngine.UI.Image>();
                if (image == null)
                {
                    image = gameObject.AddComponent<UnityEngine.UI.Image>();
                }
                if (gameObject.GetComponent<UnityEngine.UI.Button>() == null)
                {
                    gameObject.AddComponent<UnityEngine.UI.Button>();
                }
                BSButton button = gameObject.GetComponent<BSButton>();
                if (button == null)
                {
                    button = gameObject.AddComponent<BSButton>();
                }
                // The BSButton is disabled while its fields are set and then re-enabled, so its
                // enable-time logic runs with the voice trigger and muted sound already in place.
                button.enabled = false;
                button.voiceTrigger = "click";
                button.playSoundEffect = false;
                button.enabled = true;
                image.color = new Color(0, 0, 0, 0);
            }
            ForceRefreshUIWindow();
            gameObject.SetActive(true);

            // This prevents other button presses opening up the UI while we're doing our VR thing
            UIInput.lockUIPresses = true;

            yield return base.ShowCR();

            UIInput.lockUIPresses = false;

            // The short wait lets the layout settle before the TMP meshes are rebuilt; rebuilding
            // straight away can keep the bad formatting.
            yield return new WaitForSeconds(0.2f);

            RefreshTextFields();
        }

        public virtual IEnumerator RunCR()
        {
            PlayerRig activeRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
            running = true;

            // On PC we also want to prevent camera movement while the pop-up is up
            CameraControlMode controlMode = CameraControlMode.None;
            if (!AppSettings.Features.VR)
            {
                controlMode = activeRig.CameraController.GetLookAtControl();
                activeRig.CameraController.SetUserControlMode(CameraControlMode.None);
            }

            ClearUserSelection();

            yield return ShowCR();

            // When hard paused, click-to-continue falls through to WaitForUserSelectionCR, so the
            // dialog waits for an explicit selection instead.
            if (clickToContinue && !AppSettings.HardPaused)
            {
                // Soft pause is blocked while waiting for the click, and the previous setting is
                // restored afterwards even when the wait is interrupted.
                bool pauseState = AppSettings.SoftPauseAllowed;
                AppSettings.SoftPauseAllowed = false;
                bool playClickSound = true;
                while (true)
                {
                    if ((AppSettings.Features.VR && BSInput.Current.GetDown(ButtonType.Trigger)) || BSInput.Current.GetDown(ButtonType.MouseLeft))
                    {
                        break;
                    }
                    // Setting Interrupted ends the wait without the click sound. The flag is never
                    // reset here, so a reused dialog skips its next wait until it is cleared.
                    if (interrupted)
                    {
                        playClickSound = false;
                        break;
                    }
                    yield return null;
                }

                if (playClickSound)
                {
                    AudioController.Instance?.PlayUI(UISounds.Click);
                }
                AppSettings.SoftPauseAllowed = pauseState;
            }
            else
            {
                yield return WaitForUserSelectionCR();
            }

            // Input stays locked across the half-second delay and the hide animation, so the click
            // that closed the dialog cannot reach what lies behind it.
            UIInput.lockUIPresses = true;
            yield return new WaitForSeconds(0.5f);
            yield return HideCR();

            // onComplete runs after the panel has hidden but before the camera mode is restored
            // and Running turns false.
            onComplete?.Invoke();

            UIInput.lockUIPresses = false;

            if (!AppSettings.Features.VR)
            {
                activeRig.CameraController?.SetUserControlMode(controlMode);
            }

            running = false;
        }

        public void Stop()
        {
            stopped = true;
        }


        public virtual IEnumerator RunCR(string title, string description, string button, string button2 = "")
        {
            Populate(title, description, button, button2);
            yield return RunCR();
        }

        /// <summary>
        /// With the option of a forced selection, sometimes it's desirable to clear out the last selected
        /// option, and re-enable blocking to give the appear that the pop-up has been re-set, showing
        /// clicking the buttons doesn't work (because it's waiting) - useful for when you want to perform an action to swap out the buttons and retain the pop-up in place
        /// as this function returns after button has been pressed (so before the pop-up will be terminated)
        /// </summary>
        public void ClearUserSelection()
        {
            selectedOption = NoSelection;
        }

        public IEnumerator WaitForUserSelectionCR()
        {
            running = true;
            // This only returns once ButtonClicked sets a non-negative index. The extra frame lets
            // the same click finish processing before the caller carries on.
            yield return new WaitWhile(() => selectedOption == NoSelection);
            yield return null;
            running = false;
        }

        public void SimulateButtonClick(int option)
        {
            // The option indexes the BSButton components in hierarchy order, which can include the
            // click-to-continue button added at runtime and hidden buttons, so the indexes do not
            // have to match the "ButtonN" names.
            GetComponentsInChildren<BSButton>()[option].Clicked(true);
        }

        public virtual void ButtonClicked(int option)
        {
            BSLogger.Log("User selected option " + option + " in popup " + gameObject.name, BSLogger.LogClassification.Step);
            selectedOption = option;
            BSButton[] allButtons = GetComponentsInChildren<BSButton>();
            // The name of the clicked button object is reported, such as "Button1", and not its
            // label text.
            onSelection?.Invoke(allButtons[option].name);
        }

        public virtual void ButtonClicked(string option)
        {
            BSLogger.Log("User selected option " + option + " in popup " + gameObject.name, BSLogger.LogClassification.Step);
            AudioController.Instance.PlayUI(UISounds.Click);
            // A string selection has no index, so 0 is stored just to mark that a selection was
            // made.
            selectedOption = 0;
            onSelection?.Invoke(option);
        }

        public void OnSelection(Action<string> listener)
        {
            this.onSelection = listener;
        }

        public void OnCancel(Action listener)
        {
            Debug.Log("DialogUI OnCancel Not implemented");
        }

        /// <summary>
        /// Forces an update on all of the text fields to help with text formatting weirdness
        /// (Sometimes autoformat is misbehaving and all text is bold)
        /// </summary>
        private void RefreshTextFields()
        {
            foreach (TMP_Text textField in GetComponentsInChildren<TMP_Text>())
            {
                textField.ForceMeshUpdate();
            }
        }
    }
}
