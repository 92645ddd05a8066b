/*
 * When captions are enabled, shows each generic caption in order on the "CaptionsUI" target for
 * its duration, hiding it before the next one. When captions are disabled it ends at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza
{
    public class GenericCaptionsSequence : Sequence
    {
        public List<GenericCaption> genericCaptions;

        protected override IEnumerator TimelineCR()
        {
            if (AppSettings.CaptionsEnabled)
            {
                var target = CaptionsTarget.Find("CaptionsUI");
                var captionScreen = target as CaptionsTarget;
                foreach (var caption in genericCaptions)
                {
                    var captionString = caption.GetGenericCaptionText(caption.localisationID);
                    // A missing UI is logged for every caption, but each duration is still waited,
                    // so the total time stays the sum of all durations.
                    if (!target)
                    {
                        Debug.LogError("Could not find captions UI.");
                    }
                    else if (captionScreen)
                    {
                        captionScreen.DisplayCaptions(
                            captionString, 
                            captionScreen.GetGeneralCaptionTargetPosition(),
                            true);
                    }

                    yield return new WaitForSeconds(caption.duration);
                    if (captionScreen)
                        captionScreen.HideCaptions();

                }
            }
        }
    }
}
