/*
 * Pause menu dialog whose buttons open other application panels or skip content, with the visible
 * set chosen by whether the user is inside a module. It subscribes to StepSequencer's
 * OnGraphCountChange twice: once to recompute which buttons show and once to close whatever panel
 * is open. A graph change therefore both refreshes and dismisses the menu. Show recomputes the
 * buttons before animating in. Update keeps the skip-induction button disabled until the user
 * profile has a non-blank avatar name.
 */
using System;
using Mibeza.UI;
using Mibeza.Utility;
using DG.Tweening;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Mibeza
{
    public class PauseMenuUI : DialogUI
    {
        public enum PostAction
        {
            None,
            Skip,
            PopStack,
            ReturnToLobby
        }

        [SerializeField][FormerlySerializedAs("environmentUIPanels")] [Header("Script References")]
        private ApplicationUI applicationUI;

        [SerializeField] [Header("Popups")] private PopupUI confirmQuitPopup;

        [SerializeField] [Header("Buttons")] private Button settingsButton;
        [SerializeField] private Button userProfileButton;
        [SerializeField] private Button avatarButton;
        [SerializeField] private Button quitButton;
        [SerializeField] private Button crossButton;

        [SerializeField] private Button skipInductionButton;
        [SerializeField] private Button skipGraphButton;
        [SerializeField] private Button leaveModuleButton;
        [SerializeField] private Button accessibilityButton;
        [SerializeField] private Button pincodeButton;

        private bool insideModule;
        private bool insideOnboarding;
        /// <summary>
        /// Kept in a field so OnDestroy can unsubscribe the same delegate instance; a fresh lambda
        /// there would not match.
        /// </summary>
        private Action closePanelOnGraphChange;

        [Header("Other")] public PostAction postAction;

        private void Start()
        {
            applicationUI = FindObjectOfType<ApplicationUI>();

            // Both subscriptions are skipped when no StepSequencer exists. In that case the
            // buttons only update through Show.
            if (Singleton<StepSequencer>.Instance)
                Singleton<StepSequencer>.Instance.OnGraphCountChange += ChangeButtonsActiveState;

            closePanelOnGraphChange = () => applicationUI.CloseCurrentlyOpenPanel();
            if (Singleton<StepSequencer>.Instance)
                Singleton<StepSequencer>.Instance.OnGraphCountChange += closePanelOnGraphChange;

            settingsButton.onClick.AddListener(() => { applicationUI.OpenPanel(ApplicationUI.PanelType.Settings); });

            avatarButton.onClick
                .AddListener(() => { applicationUI.OpenPanel(ApplicationUI.PanelType.AvatarSelection); });

            userProfileButton.onClick
                .AddListener(() => { applicationUI.OpenPanel(ApplicationUI.PanelType.UserProfile); });

            quitButton.onClick.AddListener(() => { applicationUI.OpenPanel(ApplicationUI.PanelType.QuitApp); });

            leaveModuleButton.onClick.AddListener(() => { applicationUI.OpenPanel(ApplicationUI.PanelType.LeaveModule); });

            // Skip actions run after the menu has finished hiding, and each then clears the soft
            // pause.
            skipGraphButton.onClick.AddListener(() => { Hide(() =>
            {
                MenuActions.Skip();
                MenuActions.SetSoftPauseState(false);
            }); });
            skipInductionButton.onClick.AddListener(() => { Hide(() =>
            {
                MenuActions.SkipOrQuitModule();
                MenuActions.SetSoftPauseState(false);
            }); });

            // The accessibility and pincode panels open only after this dialog has hidden.
            // Settings, profile, avatar, quit and leave-module open straight away.
            accessibilityButton.onClick.AddListener(() =>
            {
                Hide(() => { applicationUI.OpenPanel(ApplicationUI.PanelType.Accessibility); });
            });

            pincodeButton.onClick.AddListener(() =>
            {
                Hide(() => { applicationUI.OpenPanel(ApplicationUI.PanelType.Pincode); });
            });

            crossButton.onClick.AddListener(() => { applicationUI.CloseCurrentlyOpenPanel(); });
        }

        /// <summary>
        /// Inside a module it shows leave-module and, where allowed, the skip buttons. Outside one
        /// it shows settings, quit, accessibility, pincode and, outside demo mode, the user
        /// profile. The avatar button is always hidden here.
        /// </summary>
        private void ChangeButtonsActiveState()
        {
            insideModule = Singleton<StepSequencer>.Instance.InsideContent();
            // True only inside a module whose current scenario is set and whose unit info is
            // marked as onboarding. The scenario check uses Unity's object truthiness before its
            // ID is read.
            insideOnboarding = insideModule
                               && Singleton<ScenarioManager>.Instance.CurrentScenario
                               && Singleton<ScenarioManager>.Instance.GetUnitInfoByID(Singleton<ScenarioManager>.Instance.CurrentScenario.ID)
                                   .isOnboardingUnit;

            leaveModuleButton.gameObject.SetActive(insideModule);
            settingsButton.gameObject.SetActive(!insideModule);

            userProfileButton.gameObject.SetActive(!AppSettings.DemoMode && !insideModule);
            avatarButton.gameObject.SetActive(false);
            quitButton.gameObject.SetActive(!insideModule);

            // Reset to disabled on each refresh; Update re-enables it once an avatar name exists.
            skipInductionButton.interactable = false;

            skipInductionButton.gameObject.SetActive(insideOnboarding);

            // Needs both being inside a module and the current graph allowing a skip.
            skipGraphButton.gameObject.SetActive(insideModule
                                                 && Singleton<StepSequencer>.Instance.currentGraph.allowToSkipGraph);

            accessibilityButton.gameObject.SetActive(!insideModule);
            pincodeButton.gameObject.SetActive(!insideModule);
        }

        private void Update()
        {
            if (insideOnboarding)
            {
                skipInductionButton.interactable = !Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName()
                    .IsNullOrWhitespace();
            }
        }

        private void OnDestroy()
        {
            if (Singleton<StepSequencer>.Instance)
                Singleton<StepSequencer>.Instance.OnGraphCountChange -= ChangeButtonsActiveState;

            if (Singleton<StepSequencer>.Instance)
                Singleton<StepSequencer>.Instance.OnGraphCountChange -= closePanelOnGraphChange;
        }

        /// <summary>
        /// Pass-through overrides; the wrapper tolerates a null onComplete.
        /// </summary>
        public override void Hide(Action onComplete = null)
        {
            base.Hide(() => { onComplete?.Invoke(); });
        }

        public override void Show(Action onComplete = null)
        {
            ChangeButtonsActiveState();
            base.Show(() => { onComplete?.Invoke(); });
        }
    }
}
