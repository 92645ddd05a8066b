/*
 * A sequence whose timeline and post-timeline coroutines each wait one frame and then finish; it
 * is never skipped on its own but lets the user skip it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    public class CustomisationMinVersionCheckSequence : Sequence
    {
        protected override IEnumerator TimelineCR()
        {
            yield return null;
        }

        protected override IEnumerator PostTimelineCR()
        {
            yield return null;
        }

        public override bool ShouldSkip()
        {
            return false;
        }

        public override bool AllowUserSkip()
        {
            return true;
        }
    }
}
