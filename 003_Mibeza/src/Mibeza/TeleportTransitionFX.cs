/*
 * Drives the teleport camera effect on the active player rig through
 * TransitionManager.WorldTransition, to 1 going up and to 0 going down, then waits the given
 * duration so the caller's coroutine lasts that long.
 */
using System.Collections;
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Blend between teleport transition and nothing
    /// </summary>
    public class TeleportTransitionFX : MonoBehaviour, ITransitionFX
    {
        public IEnumerator TransitionFXUp(float duration)
        {
            TransitionManager.WorldTransition(Singleton<PlayerRigManager>.Instance.ActiveRig.GetComponentInChildren<PelnetropingCameraFX>(), 1, true);
            yield return new WaitForSeconds(duration);
        }
        
        public IEnumerator TransitionFXDown(float duration)
        {
            TransitionManager.WorldTransition(Singleton<PlayerRigManager>.Instance.ActiveRig.GetComponentInChildren<PelnetropingCameraFX>(), 0, false);
            yield return new WaitForSeconds(duration);
        }
    }
}
