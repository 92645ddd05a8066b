using System.Collections;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.Animation;

namespace Mibeza
{
    /// <summary>
    /// Sequence to show how to open the journal
    /// </summary>
    public class OpenJournalTutorialSequence : Sequence, IPausable
    {
        // Script uuid to show
        [SerializeField]
        private Script script;

        // How long to wait for user to open PDA at the start before 
        // delivering a reminder
        [SerializeField]
        private float step1ReminderTimeout = 5f;

        // Script section IDs for steps
        [Header("Step 1: Open PDA/Menu")]
        [SerializeField]
        private string step1ScriptSection;
        [SerializeField]
        private string step1ReminderScriptSection;

        // Have we caught the open journal event
        private bool journalOpened;

        // Wait for the user to open the journal before
        // finishing this sequence
        [Header("Step 2: Open Journal")]
        [SerializeField]
        private bool waitForJournalOpen = true;

        // How long to wait for user to open journal before
        // delivering a reminder
        [SerializeField]
        private float step2ReminderTimeout = 10f;

        // Script section IDs for steps
        [SerializeField]
        private string step2ScriptSection;

        // Interrupt script on unpause
        bool interruptScriptOnUnpause;

        // Animation manager to deliver script section
        AnimationManager animationManager;
        IPDA pda;

        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        public void Awake()
        {
            // The PDA device is read once here, so a device swapped after Awake is not seen by
            // this sequence.
            animationManager = Singleton<AnimationManager>.Instance;
            pda = PDAManager.currentPdaDevice;

            // Patch language version if need-be
            script = Script.GetLocalisedVersion(AppSettings.CurrentLanguageCode, script);
        }

        /// <summary>
        /// Called when the journal is opened
        /// </summary>
        void JournalOpened()
        {
            journalOpened = true;
        }

        /// <summary>
        /// Timeline for this sequence
        /// </summary>
        /// <returns></returns>
        protected override IEnumerator TimelineCR()
        {
            // We need to be able to soft-pause to display the journal
            AppSettings.SoftPauseAllowed = true;

            // Initially not opened
            journalOpened = false;

            // Playback section
            yield return animationManager.PlaySection(script.GetSectionUsingID(step1ScriptSection), null);

            // Catch events
            PDAManager.OnJournalOpen += JournalOpened;

            // If the time-out passes then move on to the reminder section
            float timer = 0;
            // Polls the device's own open state, not the journal event, so opening the PDA by any
            // route ends the wait. Time.deltaTime is added after the yield, so the timer counts
            // only frames that have passed.
            while (!pda.IsOpen() && timer < step1ReminderTimeout)
            { 
                yield return null;
                timer += Time.deltaTime;
            }

            // Play the reminder part?
            if (!pda.IsOpen())
            {
                yield return animationManager.PlaySection(script.GetSectionUsingID(step1ReminderScriptSection), null);
            }

            // Wait more if need-be
            timer = 0;
            // This second wait reuses the step 1 timeout rather than step2ReminderTimeout, so with
            // the defaults the user gets up to 5 seconds more after the reminder.
            while (!pda.IsOpen() && timer < step1ReminderTimeout)
            {
                yield return null;
                timer += Time.deltaTime;
            }
                
            // Now wait for the journal to open
            // but don't pause when we open it here
            // but don't be swayed if the journal opened previously
            if (!journalOpened || !waitForJournalOpen)
            {
                // Step 2 narration plays while the journal may open, so the UI is told not to
                // pause on that open. The flag is cleared after the section, and only this branch
                // ever sets it.
                ApplicationUI.doNotPauseOnJournalOpen = true;

                // While this is set, leaving soft pause interrupts the step 2 narration through
                // OnSoftPauseStateChange.
                interruptScriptOnUnpause = true;

                // Then play part 2 of the instruction
                yield return animationManager.PlaySection(script.GetSectionUsingID(step2ScriptSection), null);

                interruptScriptOnUnpause = false;

                // Reset
                ApplicationUI.doNotPauseOnJournalOpen = false;
            }
    
            // Then below, wait for the player to open the journal.
            // or start another timer
            if (waitForJournalOpen)
            {
                // Start a timer
                timer = 0f;
                // Either the event flag or the UI state ends the wait, so a journal that opened
                // during the step 2 narration counts. With no open, the loop gives up after
                // step2ReminderTimeout and the sequence finishes anyway.
                while (!journalOpened && !ApplicationUI.journalOpen && timer < step2ReminderTimeout)
                {
                    yield return null;
                    timer += Time.deltaTime;

                }

                // Wait for the journal to be closed
                while (ApplicationUI.journalOpen)
                {
                    // This has no timeout, so the sequence cannot finish while the journal stays
                    // open.
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Clean up after playing the script
        /// </summary>
        protected override IEnumerator PostTimelineCR()
        {
            // Remove events
            PDAManager.OnJournalOpen -= JournalOpened;

            // Unsubscribing here keeps a finished sequence from still receiving journal events.
            // The handler was added part-way through the timeline, so removing it first is
            // harmless if it was never added.
            yield return base.PostTimelineCR();
        }

        /// <summary>
        /// Handle soft pause state change
        /// </summary>
        /// <param name="state"></param>
        public void OnSoftPauseStateChange(bool state)
        {
            // If unpausing - interrupt the animation as we're continuing to the game
            if (!state && interruptScriptOnUnpause)
            {
                // Stops the step 2 narration so play carries on straight into the game instead of
                // finishing the spoken prompt.
                animationManager.Interrupt();
            }
        }

        /// <summary>
        /// Not interested
        /// </summary>
        /// <param name="state"></param>
        public void OnHardPauseStateChange(bool state)
        {
        }
    }
}
