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
            var go = Views.Object("AvatarSelection", panels);
            go.AddComponent<CanvasGroup>();
            go.AddComponent<PopupUI>();
            return go.AddComponent<AvatarSelectionUI>();
        }

        static PopupUI Checkpoints(Transform panels, out CheckpointSelectionUI selection)
        {
            var popup = Panel<DialogUI>(panels, "Checkpoints");
            selection = Views.Add<CanvasGroup>(popup.transform, "CheckpointSelection").gameObject.AddComponent<CheckpointSelectionUI>();
            return popup;
        }

        static PopupUI HardPause(Transform panels)
        {
            return Panel<DialogUI>(panels, "HardPause");
        }
    }
}
