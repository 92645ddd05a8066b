using System.Collections;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Transition Effect which just fades to black an calls it a day
    /// </summary>
    public class FadeOutTransitionFX : MonoBehaviour, ITransitionFX
    {
        public IEnumerator TransitionFXUp(float duration)
        {
            // The fade out always takes 0.5 s, whatever duration is passed.
            yield return ScreenFade.Active.FadeOutCR(0.5f);
        }
        
        public IEnumerator TransitionFXDown(float duration)
        {
            yield return ScreenFade.Active.FadeInCR(duration);
        }
    }
}
