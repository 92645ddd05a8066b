using Mibeza;
using Mibeza.VR;
using UnityEngine;
using Mibeza.Utility;
using Mibeza.Avatars;
using Random = UnityEngine.Random;
using Avatar = Mibeza.Avatars.Avatar;
using System;

/// <summary>
/// Plays camera directions during narration and tracks the one avatar that a direction has hidden.
/// </summary>
public class CameraDirector : Singleton<CameraDirector>
{
    private BaseCameraDirection currentCameraDirection;
    // Keeps track of the avatar that was hidden by the camera direction, so we can unhide it when the direction is finished.
    // Only one avatar can be hidden at a time for now since only the embodied avatar can be hidden
    private Avatar hiddenEmbodiedAvatar;
    const float fadeDuration = 0.5f;

    // Called by the PlayNarrationSequence node through a CameraInstruction
    public void PlayCameraInstruction(CameraInstruction cameraInstruction)
    {
        // In VR the headset drives the camera, so scripted directions are skipped there.
        if (cameraInstruction == null || !cameraInstruction.IsAssigned() || AppSettings.Features.VR)
            return;

        // Get the actual camera direction for the current session substituting the dynamic teamplate
        string cameraDirectionID = Mustache.Replace(cameraInstruction.cameraDirectionID, ScenarioManager.Instance.currentSession.GetStates());
        // The ID can hold session-state placeholders, so it is resolved before the lookup. The
        // error below logs the unresolved template.
        var direction = Singleton<ScenarioManager>.Instance.CurrentScenario.cameraDirectionBank.GetCameraDirectionByID(cameraDirectionID);
        currentCameraDirection = direction;

        if (currentCameraDirection == null)
        {
            Debug.LogError($"CameraInstruction with cameraDirectionID {cameraInstruction.cameraDirectionID} not found in the bank.");
            return;
        }

        // First, re-enable the last hidden avatar
        if (hiddenEmbodiedAvatar)
        {
            hiddenEmbodiedAvatar.SetHidden(false);

            // Sometimes the camera directions get disrupted by other nodes that are chaining directly after the 
            // PlayNarrationSequence node, this can lead to the animation being set to the first frame of the clip
            hiddenEmbodiedAvatar.SetToIdleAnimation();
            hiddenEmbodiedAvatar = null;
        }

        // Hide the embodied avatar if needed
        if (currentCameraDirection.hideEmbodiedAvatar)
        {
            hiddenEmbodiedAvatar = AvatarManager.Instance.GetCurrentlyEmbodiedAvatar();
            hiddenEmbodiedAvatar.SetHidden(true);
        }

        switch (cameraInstruction.transition.type)
        {
            case CameraTransitionType.None:
                currentCameraDirection.PlayDirection();
                break;
            case CameraTransitionType.Fade:
                // The direction is applied only after the fade-out completes, so the camera jump
                // happens while the screen is dark. Each fade lasts 0.5 s, about 1 s in total.
                ScreenFade.Active.FadeOut(fadeDuration, () =>
                {
                    currentCameraDirection.PlayDirection();
                    ScreenFade.Active.FadeIn(fadeDuration);
                });
                break;
            case CameraTransitionType.Lerp:
                // True asks the direction to animate. The subclasses shown all pass false to the
                // base class but use the flag themselves.
                currentCameraDirection.PlayDirection(true);
                break;
        }
    }

    /// <summary>
    /// Puts the rig camera back to its default and makes any hidden embodied avatar visible again
    /// in first-person form.
    /// </summary>
    public void ResetCamera()
    {
        PlayerRigManager.Instance.ActiveRig.CameraController?.ResetToDefault();

        if (hiddenEmbodiedAvatar)
        {
            AvatarManager.Instance.GetCurrentlyEmbodiedAvatar().SetBodyForFirstPersonPoV(true);
            hiddenEmbodiedAvatar.SetHidden(false);
            hiddenEmbodiedAvatar = null;
        }
    }
}
