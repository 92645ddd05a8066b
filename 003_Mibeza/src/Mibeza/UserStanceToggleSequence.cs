/*
 * Asks the user whether to sit or stand, then seats them accordingly: option 0 means sitting,
 * option 1 standing, and any other result leaves them at the seat they had. The choice lives in a
 * static field shared by every instance, so it carries over between runs. An instance marked
 * firstTimeRunning clears it in ShouldSkip, and any other instance is skipped when sitting was
 * chosen. While it runs, pausing and bounds checks are turned off and default hands are shown; the
 * rig is recentred once the avatar is placed.
 */
using System.Collections;
using Mibeza.Avatars;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// This is a fancy seated mirror mechanic.
    /// If user is currently seated, this sequence will just finish.
    /// If user is currently standing, the user will be asked to stand still. 
    /// </summary>
    public class UserStanceToggleSequence : Sequence, IIdentifiable
    {
        [ReadOnly]
        public string id;
        [ReadOnly]
        public string translationID;
        
        [ReadOnly]
        public string standingAvatarSeat;     // Anchor id for the seat used when the user chooses to stand
        [ReadOnly]
        public string sittingAvatarSeat;    // Anchor id for the seat used when the user chooses to sit
        [ReadOnly]
        public bool firstTimeRunning = false;
        
        [SerializeField]
        private PopupUI  detectingUI;
        public GenericPopupSequence textPrefab;
        [SerializeField]
        private GenericPopupSequence textFollowPrefab;
        
        [SerializeField]
        private TextMeshProUGUI detectingText;
        
        private PlayerRigManager playerRigManager;
        private AvatarManager avatarManager;
        private Avatars.Avatar userAvatar;
        private Transform eyeTransform;
        /// <summary>
        /// Static, so a choice made by one instance is read by later ones.
        /// </summary>
        private static UserChoice userChoice;
        
        /// <summary>
        /// firstTimeRunning resets the shared choice to none before the check, so a first run is
        /// not skipped.
        /// </summary>
        public override bool ShouldSkip()
        {
            if (firstTimeRunning)
            {
                userChoice = UserChoice.none;
            }
            
            return userChoice == UserChoice.sitting;
        }

        void Awake()
        {
            playerRigManager = Singleton<PlayerRigManager>.Instance;
            avatarManager = Singleton<AvatarManager>.Instance;
            userAvatar = Singleton<AvatarManager>.Instance.GetCurrentlyEmbodiedAvatar();
            eyeTransform = Singleton<PlayerRigManager>.Instance.ActiveRig.EyeTransform;
        }
        
        #region Main Logic
        
        protected override IEnumerator TimelineCR()
        {
            // Both kinds of pause are blocked for the whole detection, but only soft pause is
            // re-allowed here.
            AppSettings.SoftPauseAllowed = false;
            AppSettings.HardPauseAllowed = false;
            yield return DetectTransition();
            AppSettings.SoftPauseAllowed = true;
        }

        IEnumerator DetectTransition()
        {
            // Bounds checks stay off until the avatar is placed and the rig recentred; OnDestroy
            // turns them back on if the sequence is destroyed before that.
            AppSettings.disableBoundChecks = true;
            
            if (!playerRigManager.IsShowingDefaultHands())
            {
                userAvatar.SetBodyForFirstPersonPoV(true);
                playerRigManager.ShowDefaultHands();
            }
            
            // Read before the popups so that a choice of none can put the user back in this seat.
            string currentSeat = avatarManager.GetUserAvatar().CurrentSeat.name;
            
            yield return DisplayNotificationPopup();

            // Ask user to transform->transformID, only if this is the first time (video inside of popup, both transformations) or the user opts for sitting.
            if (firstTimeRunning || (!firstTimeRunning && userChoice == UserChoice.sitting))
            {
                // The enum name becomes part of the localisation key, so sitting gives
                // {id}/sitting/text; on a first run with no choice it is none.
                yield return DisplayTransitionPopup(userChoice.ToString());
            }

            if (userChoice == UserChoice.sitting)
            {
                SetupUserAvatar(sittingAvatarSeat);
            }
            else if (userChoice == UserChoice.standing)
            {
                SetupUserAvatar(standingAvatarSeat);
                // Standing also stops the cached avatar from puppeting the rig.
                userAvatar.StopPuppeting();
            }
            else
            {
                SetupUserAvatar(currentSeat);
            }
            
            playerRigManager.ActiveRig.Recenter();
            
            AppSettings.disableBoundChecks = false;
        }

        /// <summary>
        /// With a user avatar and a seat that is not a standing seat, the avatar is seated,
        /// embodied and puppeted from the rig, and default hands are hidden. Otherwise the rig is
        /// moved to the seat's position raised by seatHeight plus StandardHeightAboveSeat,
        /// referenced to the ground, and default hands are shown.
        /// </summary>
        static void SetupUserAvatar(string seatName)
        {
            PlayerRigManager pr = Singleton<PlayerRigManager>.Instance;
            
            var seat = Singleton<EnvironmentManager>.Instance.GetSeat(seatName);
            var avatar = Singleton<AvatarManager>.Instance.GetUserAvatar();
            
            if (avatar && !seat.standingSeat)
            {
                avatar.PlaceInSeat(seat);
                pr.ActiveRig.SwitchToAvatarsPoV(avatar, PlayerRig.PoVMode.Embodied);
                avatar.StartPuppeting(pr.ActiveRig);
                pr.ShowDefaultHands(false);
                avatar.SetEmbodied(true);
            }
            else
            {
                var eyeHeightAboveGround = new Vector3(0, seat.seatHeight + PlayerRig.StandardHeightAboveSeat, 0);
                if (seat.standingSeat)
                {
                    pr.ActiveRig.Transport(seat.transform.position + eyeHeightAboveGround, seat.transform.rotation, ReferencePoint.Ground, true, true);
                    pr.ShowDefaultHands();
                }
                else
                {
                    pr.ActiveRig.Transport(seat.transform.position + eyeHeightAboveGround, seat.transform.rotation, ReferencePoint.Ground, true, true);
                    pr.ShowDefaultHands();
                }
            }
        }

        void OnDestroy()
        {
            AppSettings.disableBoundChecks = false;
        }

        #endregion

        /// <summary>
        /// Only shown when {translationID}/text has localised text; if it doesn't, the shared
        /// choice keeps whatever value it had.
        /// </summary>
        IEnumerator DisplayNotificationPopup()
        {
            if (!string.IsNullOrEmpty(Localisation.GetText($"{translationID}/text")))
            {
                var prefab = textPrefab;
                var notificationText = Instantiate(prefab, transform);
                notificationText.isNode = false;
                notificationText.localisationID = translationID;
                notificationText.buttonIDs.Add("button1");
                notificationText.buttonIDs.Add("button2");
                
                yield return notificationText.dialogUI.RunCR();
                // Option 0 is read as sitting and option 1 as standing; any other selection sets
                // the choice to none.
                if (notificationText.dialogUI.SelectedOption == 0)
                {
                    userChoice = UserChoice.sitting;
                }
                else if (notificationText.dialogUI.SelectedOption == 1)
                {
                    userChoice = UserChoice.standing;
                }
                else
                {
                    userChoice = UserChoice.none;
                }
                Destroy(notificationText.gameObject);
            }
        }

        /// <summary>
        /// Shows a follow-style popup with a single ready button for the given stance, only when
        /// {id}/{stance}/text exists, and destroys it once its dialog finishes.
        /// </summary>
        IEnumerator DisplayTransitionPopup(string stance)
        {
            if (!string.IsNullOrEmpty(Localisation.GetText($"{id}/{stance}/text")))
            {
                var localisationID = $"{id}/{stance}";

                var prefab = textFollowPrefab;
                var transitionPopup = Instantiate(prefab, transform);
                transitionPopup.isNode = false;
                transitionPopup.localisationID = localisationID;
                transitionPopup.buttonIDs.Add("ready");
                transitionPopup.gameObject.GetComponentInChildren<GPButtonSpawner>().buttonsSpawnDelay = 3;
                
                yield return transitionPopup.dialogUI.RunCR();
                Destroy(transitionPopup.gameObject);
            }
        }
        
        #region Support Structures
        
        private enum UserChoice
        {
            none,
            sitting,
            standing
        }
        
        #endregion
        
        public string ID => id;
    }
}
