/*
 * Runs the avatar-selection step of the content selection sequence. Initialise caches the profile
 * and scenario managers that Run reads, so Initialise must run first. Run either completes the
 * sequence at once or shows the avatar popup. When it shows the popup, it waits, yielding each
 * time, until a selection or cancel callback moves the state off Running.
 */
using Mibeza.Activities;
using Mibeza.Utility;
using System.Threading.Tasks;
using UnityEngine;

namespace Mibeza
{
    public class AvatarSelectorHandler : ActivityHandler
    {
        public AvatarSelectorData data;
        UserProfileManager userProfileManager;
        ScenarioManager scenarioManager;

        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                return;
            }

            userProfileManager = Singleton<UserProfileManager>.Instance;
            scenarioManager = Singleton<ScenarioManager>.Instance;
            SetState(ActivityState.Initialised);
        }

        public override async void Run()
        {
            SetState(ActivityState.Running);

            // The loading screen is turned off before any decision, so it stays off whether the
            // popup shows or the step completes at once.
            ContentSelectionSequence contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();
            contentSelectionSequence.SetLoadingScreen(false);

            UnitInfo unitInfo = Content.ContentTracker.currentUnitInfo;
            AvatarSelectionUI avatarSelectionUI = GetComponentInChildren<AvatarSelectionUI>(true);
            var avatarSelectionPopupUI = avatarSelectionUI.GetComponent<UI.PopupUI>();

            string user_avatar = userProfileManager.userProfile.GetUserAvatarName();

            var onboardingUnitInfo = scenarioManager.GetOnboardingUnitInfoForUnit(unitInfo.scenario.ID);
            var available_unit = scenarioManager.GetUnitInfoByID(unitInfo.scenario.ID);
            // True when the user's current avatar is allowed in the current unit; an avatar picked
            // elsewhere can make this false.
            bool unit_avatars_available = available_unit.IsAvatarAvailable(user_avatar);

            // The popup is only needed when no avatar is set or the set one is not allowed here;
            // otherwise the sequence completes with launch parameters straight away.
            if (string.IsNullOrEmpty(user_avatar) || !unit_avatars_available)
            {
                // Only users who have completed onboarding get the picker; the others skip avatar
                // choice entirely.
                if (Singleton<UserProfileManager>.Instance.userProfile.HasCompletedOnboarding())
                { 
                    if (!unit_avatars_available)
                        avatarSelectionUI.SetCustomText("settings/userProfile/repickAvatar");
                    var avatarIDS = Singleton<Avatars.AvatarManager>.Instance.GetUserAvatarsIDsForUnit().ToArray();
                    avatarSelectionUI.Populate(avatarIDS);
                    avatarSelectionUI.SetBackButton(false);
                    avatarSelectionPopupUI.Show();
                }
                else
                {
                    //If the user profile has not completed induction we should just ignore this. 
                    avatarSelectionPopupUI.Hide();
                    contentSelectionSequence.SetLaunchParametersAndComplete();
                    SetState(ActivityState.Done);
                    return;
                }
            }
            else
            {
                avatarSelectionPopupUI.Hide();
                contentSelectionSequence.SetLaunchParametersAndComplete();
                SetState(ActivityState.Done);
                return;
            }
            
            // Selecting hides the popup and then changes the avatar in a coroutine. Only when that
            // coroutine finishes does it complete the sequence and end the step.
            avatarSelectionUI.OnSelection(avatar =>
            {
                avatarSelectionPopupUI.Hide(() =>
                {
                    StartCoroutine(Mibeza.Avatars.AvatarManager.Instance.ChangeUserAvatarCR(avatar, ()=>
                    {
                        contentSelectionSequence.SetLaunchParametersAndComplete();
                        SetState(ActivityState.Done);
                    }));
                });
            });

            // Cancel ends the step without calling SetLaunchParametersAndComplete, unlike
            // selection.
            avatarSelectionUI.OnCancel(() =>
            {
                avatarSelectionPopupUI.Hide(() =>
                {
                    SetState(ActivityState.Done);
                });
            });

            // Polls once per yield until a callback sets a state other than Running.
            while (activityState == ActivityState.Running)
            {
                await Task.Yield();
            }

            SetState(ActivityState.Done);
        }

        public override void SetData(ActivityData data)
        {
            this.data = (AvatarSelectorData) data;
        }
    }
}
