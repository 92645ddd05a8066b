/*
 * Warns when there is no internet while voice recognition or learner data collection is enabled in
 * config. The sequence is skipped entirely whenever internet is available.
 */
using Mibeza.UI;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza
{
    public class InternetCheckSequence : Sequence
    {
        public DialogUI dialogUI;

        public override bool ShouldSkip()
        {
            return AppSettings.Features.Internet;
        }
        protected override IEnumerator TimelineCR()
        {
            AppSettings.HardPauseAllowed = false;

            bool showWarning = false;
            // Re-evaluates the condition on each pass, so the warning repeats while option 0 is
            // chosen and the problem persists. Any other option, or the condition clearing, ends
            // the loop.
            do
            {
                showWarning = !AppSettings.Features.Internet &&
                    (ConfigManager.GetBool("privacy/voiceRecognition") ||
                    ConfigManager.GetBool("privacy/learnerDataCollection"));

                if (showWarning)
                    yield return dialogUI.RunCR();
            }
            while (dialogUI.SelectedOption == 0 && showWarning);
        }
    }
}
