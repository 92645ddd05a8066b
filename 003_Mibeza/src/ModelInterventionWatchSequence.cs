/*
 * Lets the user watch a model avatar act out a script section with the pelnetroWith avatar. Under
 * a fade to black it hides the user's avatar, seats the model avatar in the user's seat facing the
 * pelnetro avatar, and moves the view. In VR the view goes to the pelnetro avatar or a named seat;
 * otherwise the script's first camera instruction plays. After the section, a second fade hides
 * the model, shows the user's avatar again, resets the camera and returns the rig to the user's
 * avatar in embodied mode.
 */
using System.Collections;
using Mibeza;
using Mibeza.Animation;
using Mibeza.Avatars;
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;
using Avatar = Mibeza.Avatars.Avatar;

public class ModelInterventionWatchSequence: Mibeza.Sequence
{
    [HideInInspector]
    public Script script;
    [HideInInspector]
    public string modelInteractionScriptSection;
    [HideInInspector]
    public string modelInteractionAvatar;
    [HideInInspector]
    public string pelnetroWith;
    [HideInInspector]
    public string modelInteractionUserSeat;

    private PlayerRig playerRig;
    private ScreenFade screenFade;
    private Avatar userAvatar;
    private AvatarManager avatarManager;

    private void Awake()
    {
        avatarManager = Singleton<AvatarManager>.Instance;
        // The active fade and rig are captured once here, so later changes to either are not seen.
        screenFade = ScreenFade.active;
        playerRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
    }

    private IEnumerator MoveSeatsCR(Avatar userAvatar, Avatar modelAvatar, Avatar pelnetroAvatar)
    {
        yield return screenFade.FadeOutCR(0.5f);

        userAvatar.gameObject.SetActive(false);
        // The model takes the seat the user's avatar was in.
        modelAvatar.PlaceInSeat(userAvatar.CurrentSeat);
        modelAvatar.gameObject.SetActive(true);
        modelAvatar.LookAt(pelnetroAvatar);

        if (AppSettings.Features.VR)
        {
            // With no seat set, the view moves into the pelnetro avatar; otherwise it moves to the
            // named seat.
            if (modelInteractionUserSeat == "")
            {
                playerRig.SwitchToAvatarsPoV(pelnetroAvatar, PlayerRig.PoVMode.PoVOnly);
            }
            else
            {
                var seat = EnvironmentManager.Instance.GetSeat(modelInteractionUserSeat);
                playerRig.SwitchToSeatPoV(seat);
            }
        }
        else
        {
            Singleton<CameraDirector>.Instance.PlayCameraInstruction(script.GetFirstCameraInstruction());
        }

        // The screen stays black for one second before fading in, so a move takes about 0.5 + 1 +
        // 0.5 = 2 seconds.
        yield return new WaitForSeconds(1.0f);
        yield return screenFade.FadeInCR(0.5f);
    }

    private IEnumerator RestoreSeatsCR(Avatar userAvatar, Avatar modelAvatar, Avatar pelnetroAvatar)
    {
        yield return screenFade.FadeOutCR(0.5f);
        
        modelAvatar.gameObject.SetActive(false);
        userAvatar.gameObject.SetActive(true);
        
        Singleton<CameraDirector>.Instance.ResetCamera();
        // Restored to embodied mode in both VR and desktop.
        playerRig.SwitchToAvatarsPoV(userAvatar, PlayerRig.PoVMode.Embodied);
        
        yield return screenFade.FadeInCR(0.5f);
    }
    
    private IEnumerator WatchModelInterventionCR()
    {
        var modelAvatar = avatarManager.GetAvatar(modelInteractionAvatar, true);
        var pelnetroAvatar = avatarManager.GetAvatar(pelnetroWith, true);
        var userAvatar = avatarManager.GetUserAvatar();

        yield return MoveSeatsCR(userAvatar, modelAvatar, pelnetroAvatar);

        ScriptSection modelInteraction = script.GetSectionUsingID(modelInteractionScriptSection);

        yield return Singleton<AnimationManager>.Instance.PlaySection(modelInteraction);

        yield return RestoreSeatsCR(userAvatar, modelAvatar, pelnetroAvatar);

        // On desktop, user camera control is set to none after the restore.
        if (!AppSettings.Features.VR)
            playerRig.CameraController.SetUserControlMode(CameraControlMode.None);
    }

    protected override IEnumerator TimelineCR()
    {
        yield return WatchModelInterventionCR();
    }
}
