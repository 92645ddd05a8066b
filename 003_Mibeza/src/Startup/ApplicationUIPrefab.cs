using Mibeza.UI;
using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// ApplicationUI with its menu panels (each built inactive, so that it wakes when first
    /// shown), the confirm and cancel buttons, and the collapsible menu. The panels are built
    /// by the Panels* files beside this one.
    /// </summary>
    public static partial class ApplicationUIPrefab
    {
        public static void Build(Transform canvas)
        {
            CollapsibleMenu(canvas);
            var go = Views.Object("ApplicationUI", canvas);
            var ui = go.AddComponent<ApplicationUI>();
            var panels = go.transform;

            ui.confirmQuitPopup = Views.Dialog(panels, "QuitApp", 0);
            Views.Texts(ui.confirmQuitPopup.transform, "dialog/quit/header", "dialog/quit/text");
            ui.quitConfirm = Views.Button(ui.confirmQuitPopup.transform, "Quit", Localisation.GetText("QUIT"));
            ui.quitCancel = Views.Button(ui.confirmQuitPopup.transform, "Cancel", Localisation.GetText("CANCEL"));
            ui.leaveModulePopup = Views.Dialog(panels, "LeaveModule", 0);
            Views.Texts(ui.leaveModulePopup.transform, "dialog/leaveModule/header", "dialog/leaveModule/text");
            ui.leaveConfirm = Views.Button(ui.leaveModulePopup.transform, "Leave", Localisation.GetText("dialog/leaveModule/button"));
            ui.leaveCancel = Views.Button(ui.leaveModulePopup.transform, "Cancel", Localisation.GetText("CANCEL"));

            ui.settingsMenuUI = Settings(panels);
            ui.privacyInfoPopup = PrivacyInfo(panels);
            ui.accessibilityMenu = Accessibility(panels);
            ui.debugPopup = Debug(panels);
            ui.userProfileMenuUI = UserProfile(panels, out ui.userProfileChangeAvatar);
            ui.pincodePopupUI = Pincode(panels);
            ui.avatarSelectionUI = AvatarSelection(panels);
            ui.checkpointPopupUI = Checkpoints(panels, out ui.checkpointSelectionUI);
            ui.hardPausePopup = HardPause(panels);
            ui.journalPopup = Journal(panels, out ui.journalBrowserUI);
            ui.vrMenuUI = Views.Dialog<PauseMenuUI>(panels, "VRMenu");
            foreach (Transform panel in panels)
                panel.gameObject.SetActive(false);
        }

        /// <summary>
        /// A menu panel of a given DialogUI type with its title and description.
        /// </summary>
        static T Panel<T>(Transform parent, string name) where T : DialogUI
        {
            return Views.Dialog<T>(parent, name, 0);
        }
    }
}
