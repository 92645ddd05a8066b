using System.Collections.Generic;
using Mibeza.UI;
using Mibeza.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The sequence prefabs of a module's steps, with the views that their code looks up.
    /// </summary>
    public static class StepPrefabs
    {
        public static GameObject Staging()
        {
            return LaunchPrefabs.Sequence<ChangeStagingSequence>("Staging");
        }

        public static GameObject Watch()
        {
            return LaunchPrefabs.Sequence<WatchSequence>("Watch");
        }

        public static GameObject GenericCaptions()
        {
            return LaunchPrefabs.Sequence<GenericCaptionsSequence>("GenericCaptions");
        }

        /// <summary>
        /// The conversation: the options dialog (its "List" of Option1..4, each answering
        /// ButtonClicked(i), and the "StatusMessage"), the feedback and response popups, the
        /// congratulations, the review checklist (a row a wrong answer, with its tick or cross and
        /// a Replay button answering ButtonClicked(1 + row)) and the replay panel.
        /// </summary>
        public static GameObject Conversation()
        {
            var prefab = Views.Prefab("Conversation");
            var conversation = prefab.AddComponent<ConversationSequence>();
            Views.Set(conversation, "addonsHolder", Views.Object("Addons", prefab.transform).transform);
            var options = Views.Dialog(prefab.transform, "Options", 0);
            options.gameObject.AddComponent<PositionForUser>();
            var list = Views.Object("List", options.transform).transform;
            for (int i = 0; i < 4; i++)
                Views.Button(list, "Option" + (i + 1), "", options.ButtonClicked, i);
            Views.Text(options.transform, "StatusMessage");
            conversation.optionsDialog_NoVR = options;
            conversation.optionsDialog_VR = options;
            conversation.feedbackUI = Views.Dialog(prefab.transform, "Feedback", 2);
            conversation.feedbackUI.transform.Find("Button2").gameObject.SetActive(false);
            conversation.responseUI = Views.Dialog(prefab.transform, "Response", 1);
            conversation.congratsUI = Views.Dialog(prefab.transform, "Congratulations", 1);
            conversation.reviewUI = Views.Dialog(prefab.transform, "Review", 1);
            var checklist = Views.Add<ChecklistUI>(conversation.reviewUI.transform, "Checklist").transform;
            for (int i = 0; i < 4; i++)
            {
                var row = Views.Panel(checklist, "Item" + (i + 1)).transform;
                Views.Text(row, "Text");
                Views.Text(row, "Tick", "\u2713");
                Views.Text(row, "Cross", "\u2717");
                Views.Button(row, "Replay", Localisation.GetText("steps/replay"), conversation.reviewUI.ButtonClicked, i + 1);
            }
            var replay = Views.Panel(prefab.transform, "Replay").gameObject.AddComponent<PopupUI>();
            Views.Text(replay.transform, "Response");
            conversation.replayUI = replay;
            Views.Set(conversation, "replayAnimator", replay.gameObject.AddComponent<Animator>());
            return prefab;
        }

        /// <summary>
        /// A GenericPopup's prefab: a dialog whose title and text the GPTextHandler fills from
        /// "&lt;id&gt;/title" and "&lt;id&gt;/text", and whose buttons the GPButtonSpawner makes, one for each
        /// of the node's buttons, labelled "&lt;id&gt;/&lt;button&gt;".
        /// </summary>
        public static GameObject Popup(string name)
        {
            var prefab = Views.Prefab(name);
            var sequence = prefab.AddComponent<GenericPopupSequence>();
            sequence.dialogUI = Views.Dialog(prefab.transform, "Dialog", 0);
            var dialog = sequence.dialogUI.transform;
            var texts = dialog.gameObject.AddComponent<GPTextHandler>();
            texts.textFields.Add(Field("title", dialog.Find("Title")));
            texts.textFields.Add(Field("text", dialog.Find("Description")));
            Views.Set(texts, "paginatedTextFields", new List<LinkedTextPages>());
            var spawner = dialog.gameObject.AddComponent<GPButtonSpawner>();
            spawner.buttonParent = Views.Object("Buttons", dialog).transform;
            spawner.buttonPrefab = ButtonPrefab("PopupButton");
            return prefab;
        }

        static GPTextHandler.TextFieldClass Field(string suffix, Transform text)
        {
            return new GPTextHandler.TextFieldClass { translationSuffix = suffix, textField = text.GetComponent<TextMeshProUGUI>() };
        }

        /// <summary>
        /// A button prefab for code that spawns buttons: the button with its "Text" label.
        /// </summary>
        public static GameObject ButtonPrefab(string name)
        {
            var prefab = Views.Prefab(name);
            prefab.AddComponent<Image>();
            prefab.AddComponent<Button>();
            Views.Text(prefab.transform, "Text");
            prefab.AddComponent<BSButton>();
            return prefab;
        }
    }
}
