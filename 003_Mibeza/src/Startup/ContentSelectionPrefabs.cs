using Mibeza.Content;
using Mibeza.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The content selection sequence and the prefabs of its panels, one per panel type that the
    /// selection can reach.
    /// </summary>
    public static class ContentSelectionPrefabs
    {
        public static GameObject Sequence()
        {
            var prefab = Views.Prefab("ContentSelection");
            var sequence = prefab.AddComponent<ContentSelectionSequence>();
            var frame = Views.Dialog(prefab.transform, "ContentSelectionFrame", 0);
            Views.Set(sequence, "dialogUI", frame);
            Views.Set(sequence, "panelHolder", Views.Object("Panels", prefab.transform).transform);
            var loading = Views.Panel(prefab.transform, "Loading", false);
            Views.Text(loading.transform, "Text", Localisation.GetText("LOADING"));
            Views.Set(sequence, "loadingPanel", loading);
            var panels = new System.Collections.Generic.List<ContentSelectionSequence.PanelSetup>
            {
                Panel(PanelType.ModulesFlat, ModulesFlat()),
                Panel(PanelType.Checkpoints, Checkpoints()),
                Panel(PanelType.AvatarSelection, AvatarSelection()),
            };
            Views.Set(sequence, "panels", panels);
            return prefab;
        }

        static ContentSelectionSequence.PanelSetup Panel(PanelType type, GameObject prefab)
        {
            return new ContentSelectionSequence.PanelSetup { panelType = type, panelPrefab = prefab };
        }

        /// <summary>
        /// A panel: CanvasGroup, UIWindow for keyboard navigation, its handler and its UI.
        /// </summary>
        static GameObject PanelPrefab<THandler>(string name) where THandler : Component
        {
            var prefab = Views.Prefab(name);
            prefab.AddComponent<CanvasGroup>();
            prefab.AddComponent<UIWindow>();
            prefab.AddComponent<THandler>();
            return prefab;
        }

        public static Pagination Pagination(Transform parent, Transform pageHolder)
        {
            var pagination = Views.Add<Pagination>(parent, "Pagination");
            Views.Set(pagination, "pageHolder", pageHolder);
            Views.Set(pagination, "pageTurning", true);
            Views.Set(pagination, "previousButton", Views.Button(pagination.transform, "Previous", "<"));
            Views.Set(pagination, "nextButton", Views.Button(pagination.transform, "Next", ">"));
            Views.Set(pagination, "delimiterHolder", pagination.transform);
            Views.Set(pagination, "delimiterParentPrefab", Views.Prefab("Delimiters"));
            var delimiter = Views.Prefab("Delimiter");
            delimiter.AddComponent<Image>();
            Views.Set(pagination, "delimiterPrefab", delimiter);
            return pagination;
        }

        static GameObject ModulesFlat()
        {
            var prefab = PanelPrefab<ModuleFlatSelectorHandler>("ModulesFlat");
            var ui = prefab.AddComponent<ModuleSelectionUI>();
            Views.Set(ui, "titleText", Views.Text(prefab.transform, "Title"));
            Views.Set(ui, "description", Views.Text(prefab.transform, "Description"));
            var holder = Views.Object("Cards", prefab.transform).transform;
            Views.Set(ui, "moduleCardHolder", holder);
            Views.Set(ui, "pagination", Pagination(prefab.transform, holder));
            var page = Views.Prefab("ModulePage");
            page.AddComponent<CanvasGroup>();
            Views.Set(ui, "modulePagePrefab", page);
            Views.Set(ui, "moduleCardPrefab", UnitCard());
            Views.Set(prefab.GetComponent<ModuleFlatSelectorHandler>(), "backButton", Views.Button(prefab.transform, "Back", "Back"));
            return prefab;
        }

        /// <summary>
        /// A unit's card: title, description, duration, progress, download gauge, start and
        /// restart.
        /// </summary>
        static GameObject UnitCard()
        {
            var card = Views.Prefab("UnitCard");
            card.AddComponent<Image>();
            card.AddComponent<Button>();
            card.AddComponent<CanvasGroup>();
            var item = card.AddComponent<LargeUnitItem>();
            Views.Set(item, "titleText", Views.Text(card.transform, "Title"));
            Views.Set(item, "descriptionText", Views.Text(card.transform, "Description"));
            Views.Set(item, "durationText", Views.Text(card.transform, "Duration"));
            Views.Set(item, "image", Views.Add<Image>(card.transform, "Image"));
            Views.Set(item, "captionsAvailableIcon", Views.Add<Image>(card.transform, "Captions"));
            var progress = Views.Add<ProgressBarUI>(card.transform, "Progress");
            Views.Set(progress, "text", Views.Text(progress.transform, "Text"));
            Views.Set(progress, "bar", Views.Object("Bar", progress.transform));
            Views.Set(progress, "fillBar", Views.Add<Image>(progress.transform.Find("Bar"), "Fill"));
            Views.Set(item, "progressBarUI", progress);
            var gauge = Views.Add<GaugeUI>(card.transform, "Download");
            Views.Set(gauge, "fillImage", Views.Add<Image>(gauge.transform, "Fill"));
            Views.Set(gauge, "text", Views.Text(gauge.transform, "Text"));
            Views.Set(item, "downloadGaugeUI", gauge);
            Views.Set(item, "startButton", Views.Button(card.transform, "Start", "Start"));
            Views.Set(item, "restartButton", Views.Button(card.transform, "Restart", "Restart"));
            return card;
        }

        static GameObject Checkpoints()
        {
            var prefab = PanelPrefab<CheckpointSelectorHandler>("Checkpoints");
            var ui = Views.Object("CheckpointSelection", prefab.transform, false);
            ui.AddComponent<CanvasGroup>();
            ui.AddComponent<CheckpointSelectionUI>();
            return prefab;
        }

        static GameObject AvatarSelection()
        {
            var prefab = PanelPrefab<AvatarSelectorHandler>("AvatarSelection");
            var ui = Views.Object("AvatarSelectionUI", prefab.transform, false);
            ui.AddComponent<CanvasGroup>();
            ui.AddComponent<AvatarSelectionUI>();
            ui.AddComponent<PopupUI>();
            return prefab;
        }
    }
}
