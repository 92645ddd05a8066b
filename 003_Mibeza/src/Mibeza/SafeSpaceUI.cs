/*
 * Moves the player rig to this object's transform behind a screen fade and shows a dialog, then
 * reverses the trip on request. Both coroutines use real-time waits, so their timings hold
 * whatever the time scale. While the user is in the safe space, AppSettings.canCancelHardPause and
 * ApplicationUI.allowUIMenus are off. alreadyActive stops a second activation until deactivation
 * has finished. The callback given to ActivateSafeSpace runs at the end of deactivation.
 */
using System.Collections;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;

namespace Mibeza
{
    public class SafeSpaceUI : MonoBehaviour
    {
        [SerializeField] private DialogUI safeSpaceDialog;
        private Vector3 lastUserPos;
        private Quaternion lastUserRot;
        private PlayerRig playerRig;
        private System.Action deactivateAction;
        private bool alreadyActive;

        private void Awake()
        {
            // The rig is captured once in Awake and reused for both moves.
            playerRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
        }

        public void ActivateSafeSpace(System.Action onDeactivate = null)
        {
            deactivateAction = onDeactivate;
            StartCoroutine(ActivateSafeSpaceCR_PF());
        }

        public void DeactivateSafeSpace()
        {
            StartCoroutine(DeactivateSafeSpaceCR_PF());
        }

        private IEnumerator ActivateSafeSpaceCR_PF()
        {
            AppSettings.canCancelHardPause = false;
            ApplicationUI.allowUIMenus = false;
            if (alreadyActive) yield break;

            alreadyActive = true;
            
            // Fade out
            ScreenFade.Active.FadeOut_PF(0.5f, null, true);

            // Waits 0.6 s, a little longer than the 0.5 s fade, so the rig jump happens while the
            // screen is dark.
            yield return new WaitForSecondsRealtime(0.6f);
            
            // Move user to safe space
            lastUserPos = playerRig.RootTransform.position;
            lastUserRot = playerRig.RootTransform.rotation;
            // Places the rig one unit above this transform; a transform at (0, 0, 5) puts the rig
            // at (0, 1, 5).
            var safeSpaceHeightAdjust = Vector3.up;

            playerRig.RootTransform.position = transform.position + safeSpaceHeightAdjust;
            playerRig.RootTransform.rotation = transform.rotation;
            GetComponentInChildren<PositionForUser>().SetPosition();
            
            // Fade in
            ScreenFade.Active.FadeIn_PF(0.5f, null, true);
            
            yield return new WaitForSecondsRealtime(0.6f);
            
            // Show dialog
            safeSpaceDialog.Show();
        }

        private IEnumerator DeactivateSafeSpaceCR_PF()
        {
            safeSpaceDialog.Hide();
            // Gives the dialog 0.5 s to hide before fading; the whole return takes about 1.7 s.
            yield return new WaitForSecondsRealtime(0.5f);

            
            // Fade out
            ScreenFade.Active.FadeOut_PF(0.5f, null, true);

            yield return new WaitForSecondsRealtime(0.6f);
            
            // Move user back
            playerRig.RootTransform.position = lastUserPos;
            playerRig.RootTransform.rotation = lastUserRot;
            
            // Fade in
            ScreenFade.Active.FadeIn_PF(0.5f, null, true);
            
            yield return new WaitForSecondsRealtime(0.6f);
            AppSettings.canCancelHardPause = true;
            ApplicationUI.allowUIMenus = true;
            
            deactivateAction?.Invoke();

            alreadyActive = false;
        }
    }
}
