using Mibeza.UI;
using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// The content panels of ApplicationUI: avatar selection, the checkpoint menu, the hard pause.
    /// </summary>
    public static partial class ApplicationUIPrefab
    {
        static AvatarSelectionUI AvatarSelection(Transform panels)
        {
            var ui = ContentSelectionPrefabs.AvatarMenu(Views.Object("AvatarSelection", panels));
            ui.backButtonEnabled = true;
            return ui;
        }

        static PopupUI Checkpoints(Transform panels, out CheckpointSelectionUI selection)
        {
            var popup = Panel<DialogUI>(panels, "Checkpoints");
            // Shown with its popup, which opens once the menu is populated.
            selection = ContentSelectionPrefabs.CheckpointMenu(Views.Object("CheckpointSelection", popup.transform));
            return popup;
        }

        /// <summary>
        /// The hard-pause panel: resume (and its cross), the TV close-up and the safe space.
        /// </summary>
        static PopupUI HardPause(Transform panels)
        {
            var go = Views.Object("HardPause", panels);
            go.AddComponent<CanvasGroup>();
            var pause = go.AddComponent<PauseUIHandler>();
            // It opens with its animation, which plays while time is stopped.
            ContentSelectionPrefabs.Animated(pause, 0.3f);
            Views.Text(go.transform, "Title", Localisation.GetText("pause/header"));
            Views.Set(pause, "closeButton", Views.Button(go.transform, "Close", "X"));
            Views.Set(pause, "resumeButton", Views.Button(go.transform, "Resume", Localisation.GetText("RESUME")));
            var tvCloseUp = Views.Add<TVCloseUpUI>(go.transform, "TVCloseUpUI", false);
            Views.Set(pause, "tvCloseUpUI", tvCloseUp);
            Views.Set(pause, "tvCloseUpButton", Views.Button(go.transform, "TVCloseUp", Localisation.GetText("pause/tvCloseUp")));
            var safeSpace = Views.Add<SafeSpaceUI>(go.transform, "SafeSpace", false);
            Views.Set(pause, "safeSpaceObject", safeSpace.gameObject);
            Views.Set(pause, "safeSpaceButton", Views.Button(go.transform, "SafeSpaceButton", Localisation.GetText("pause/safeSpace")));
            return pause;
        }
    }
}
