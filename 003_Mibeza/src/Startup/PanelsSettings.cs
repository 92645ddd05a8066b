using Mibeza.UI;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The settings panels of ApplicationUI: settings, privacy information, accessibility, debug.
    /// </summary>
    public static partial class ApplicationUIPrefab
    {
        /// <summary>
        /// The settings panel: a user column (voice recognition, usage mode) and a system column
        /// (language, microphone, updates, licence), cancel and apply; the view shown inside a
        /// module says why nothing can be changed there. Six quick clicks on the title (a button
        /// without a label over it) turn developer mode on. The privacy information panel that it returns to is built here too.
        /// </summary>
        static SettingsMenuUI Settings(Transform panels)
        {
            var privacy = Panel<DialogUI>(panels, "PrivacyInfo");
            Views.Texts(privacy.transform, "settings/privacy/header", "");
            Views.Text(privacy.transform, "Info");
            Views.Button(privacy.transform, "Close", Localisation.GetText("OK"));

            var settings = Panel<SettingsMenuUI>(panels, "Settings");
            Views.Texts(settings.transform, "settings/header", "");
            Views.Button(settings.transform, "Settings title", "", null).gameObject.AddComponent<DebugModeButton>();
            Views.Set(settings, "privacyInfoUI", privacy);

            var enabled = Views.Object("Enabled", settings.transform);
            var user = Views.Panel(enabled.transform, "UserSettings");
            Views.Set(settings, "userSettings", user.gameObject);
            Views.Set(settings, "privacyMessage", Views.Text(user.transform, "PrivacyMessage", Localisation.GetText("settings/privacyMessage")));
            Views.Set(settings, "voiceToggle", Toggle(user.transform, "VoiceRecognition", "settings/voiceRecognition", settings.ToggleSetting));
            Views.Set(settings, "usageModeButton", Row(user.transform, "UsageMode", "settings/usageMode"));

            var system = Views.Object("SystemSettings", enabled.transform);
            Views.Set(settings, "systemSettings", system);
            Views.Set(settings, "languageButton", Row(system.transform, "Language", "settings/language"));
            Views.Set(settings, "microphoneButton", Row(system.transform, "Microphone", "settings/microphone"));
            Views.Set(settings, "checkForUpdateButton", Views.Button(system.transform, "CheckForUpdate", Localisation.GetText("settings/checkForUpdate")));
            Views.Set(settings, "licenseHeader", Views.Text(system.transform, "LicenseHeader", Localisation.GetText("settings/license/header")));
            Views.Set(settings, "licenseButton", Views.Button(system.transform, "License", Localisation.GetText("settings/license/button")));
            Views.Set(settings, "licenseMessage", Views.Text(system.transform, "LicenseMessage", Localisation.GetText("settings/license/message")).gameObject);
            Views.Set(settings, "cancelButton", Views.Button(enabled.transform, "Cancel", Localisation.GetText("CANCEL")));
            Views.Set(settings, "applyButton", Views.Button(enabled.transform, "Apply", Localisation.GetText("APPLY")));
            Views.Set(settings, "enabledView", enabled);

            var disabled = Views.Object("Disabled", settings.transform);
            Views.Text(disabled.transform, "Text", Localisation.GetText("settings/disabled"));
            Views.Set(settings, "backButton", Views.Button(disabled.transform, "Back", Localisation.GetText("BACK")));
            Views.Set(settings, "disabledView", disabled);
            return settings;
        }

        /// <summary>
        /// Built with the settings panel, which hides and shows it.
        /// </summary>
        static DialogUI PrivacyInfo(Transform panels)
        {
            return panels.Find("PrivacyInfo").GetComponent<DialogUI>();
        }

        /// <summary>
        /// The accessibility panel: three pages (general, mobility, keyboard) turned by its
        /// pagination, a toggle with its Animator for each setting, close and apply.
        /// </summary>
        static AccessibilityMenu Accessibility(Transform panels)
        {
            var menu = Panel<AccessibilityMenu>(panels, "Accessibility");
            Views.Texts(menu.transform, "accessibility/header", "");
            var pages = Views.Object("Pages", menu.transform).transform;
            var general = Page(pages, "General", "accessibility/general");
            Views.Set(menu, "firstPanel", general.gameObject);
            foreach (var setting in new[] { "captions", "captionsBackground", "captionsPrefix", "photosensitivity", "speechControl", "magnifier", "voiceAlternativeInput", "timeBasedAlternative" })
                Views.Set(menu, setting + "Toggle", Toggle(general, setting, "accessibility/" + setting, menu.ToggleSetting));
            var mobility = Page(pages, "Mobility", "accessibility/mobility");
            Views.Set(menu, "HeadMovementToggle", Toggle(mobility, "HeadMovement", "accessibility/headMovement", menu.ToggleSetting));
            Views.Set(menu, "HandMovementToggle", Toggle(mobility, "HandMovement", "accessibility/handMovement", menu.ToggleSetting));
            var keyboard = Page(pages, "Keyboard", "accessibility/keyboard");
            Views.Set(menu, "screenReaderToggle", Toggle(keyboard, "ScreenReader", "accessibility/screenReader", menu.ToggleSetting));
            ContentSelectionPrefabs.Pagination(menu.transform, pages);
            Views.Set(menu, "closeButton", Views.Button(menu.transform, "Close", Localisation.GetText("CLOSE")));
            Views.Set(menu, "applyButton", Views.Button(menu.transform, "Apply", Localisation.GetText("APPLY")));
            return menu;
        }

        /// <summary>
        /// The debug panel: the log with its clear and show-all buttons, the steps and transcript
        /// logs each with the button that uploads it, the unlock buttons, a toggle for each overlay
        /// and flag, and close.
        /// </summary>
        static DebugMenuUI Debug(Transform panels)
        {
            var menu = Panel<DebugMenuUI>(panels, "Debug");
            Views.Texts(menu.transform, "debug/header", "");
            var toggles = Views.Object("Toggles", menu.transform).transform;
            foreach (var setting in new[] { "info", "videoInfo", "llm", "feedback", "shortcutOverlay", "conversationDebugFlags", "onboarding", "terminal" })
                Views.Set(menu, setting + "Toggle", Toggle(toggles, setting, "debug/" + setting, menu.ToggleSetting));
            Views.Set(menu, "unlockUnitsButton", Views.Button(menu.transform, "UnlockUnits", Localisation.GetText("debug/unlockUnits")));
            Views.Set(menu, "unlockCheckpointButton", Views.Button(menu.transform, "UnlockCheckpoints", Localisation.GetText("debug/unlockCheckpoints")));

            var subMenus = Views.Object("SubMenus", menu.transform).transform;
            Views.Set(menu, "subMenuParent", subMenus);
            var logger = LogPanel<DebugDisplayLogPanel>(subMenus, "Log");
            Views.Set(logger, "clearButton", Views.Button(logger.transform, "Clear", Localisation.GetText("debug/clear")));
            Views.Set(logger, "showAllLogsButton", Views.Button(logger.transform, "ShowAll", Localisation.GetText("debug/showAll")));
            Views.Set(menu, "logger", logger);
            var uploader = Views.Add<LogUploader>(subMenus, "LogUploader");
            foreach (var panel in new ScrollableTextDisplayUI[] { LogPanel<DebugStepsPanel>(subMenus, "Steps"), LogPanel<DebugTranscriptPanel>(subMenus, "Transcript") })
            {
                Views.Set(panel, "logUploader", uploader);
                Views.Set(panel, "submitButton", Views.Button(panel.transform, "Submit", Localisation.GetText("debug/upload" + panel.name)));
            }
            Views.Set(menu, "closeButton", Views.Button(menu.transform, "Close", Localisation.GetText("CLOSE")));
            return menu;
        }

        /// <summary>
        /// A toggle with its label and the Animator that the menus drive; onChange, the menu's
        /// ToggleSetting, is wired with the toggle as its argument, as the prefab holds it.
        /// </summary>
        static Toggle Toggle(Transform parent, string name, string term, UnityAction<Toggle> onChange)
        {
            var go = Views.Object(name, parent);
            var toggle = go.AddComponent<Toggle>();
            go.AddComponent<Animator>();
            Views.Text(go.transform, "Label", Localisation.GetText(term));
            UnityEventTools.AddObjectPersistentListener(toggle.onValueChanged, onChange, toggle);
            return toggle;
        }

        /// <summary>
        /// A setting's label and the button that shows its value and steps to the next one.
        /// </summary>
        static Button Row(Transform parent, string name, string term)
        {
            Views.Text(parent, name + "Label", Localisation.GetText(term));
            return Views.Button(parent, name, "");
        }

        static Transform Page(Transform pages, string name, string term)
        {
            var page = Views.Panel(pages, name).transform;
            Views.Text(page, "Title", Localisation.GetText(term));
            return page;
        }

        /// <summary>
        /// A scrolling text panel: its title, the text and the scroll view.
        /// </summary>
        static T LogPanel<T>(Transform parent, string name) where T : ScrollableTextDisplayUI
        {
            var panel = Views.Add<T>(parent, name);
            Views.Text(panel.transform, "Title", Localisation.GetText("debug/" + char.ToLower(name[0]) + name.Substring(1)));
            Views.Set(panel, "log", Views.Text(panel.transform, "Text"));
            Views.Set(panel, "scroller", panel.gameObject.AddComponent<ScrollRect>());
            return panel;
        }
    }
}
