/*
 * Builds the speech and LLM sequence prefabs in code rather than from assets. Each method creates
 * a root object through LaunchPrefabs.Sequence or Views.Prefab and adds its sequence or UI
 * component. It then builds child views with the Views helpers and hands them to the component,
 * mostly through Views.Set, which names the target field by string. A renamed field in one of
 * these components therefore stops matching here without a compile error. CoachReview feeds the
 * coach's Review node and ChatController the chat's controller spawner.
 */
using System.Collections.Generic;
using Mibeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The sequence prefabs of speech and the LLM, each with the views that its code looks up or
    /// has serialized.
    /// </summary>
    public static class SpeechPrefabs
    {
        /// <summary>
        /// WaitForSaidPhrase: a dialog with the header and text holders and a skip button.
        /// </summary>
        public static GameObject WaitForSaidPhrase()
        {
            var prefab = LaunchPrefabs.Sequence<WaitForSaidPhraseSequence>("WaitForSaidPhrase");
            var sequence = prefab.GetComponent<WaitForSaidPhraseSequence>();
            // A dialog with no buttons; the Title and Description children looked up below must
            // exist under it, or the Find calls return null and the .gameObject access throws.
            var dialog = Views.Dialog(prefab.transform, "Dialog", 0);
            Views.Set(sequence, "dialogUI", dialog);
            sequence.headerHolder = dialog.transform.Find("Title").gameObject;
            sequence.textHolder = dialog.transform.Find("Description").gameObject;
            // The skip button has an empty label and calls Press_SkipButton; the sequence keeps
            // only its GameObject.
            sequence.skipButton = Views.Button(dialog.transform, "Skip", "", sequence.Press_SkipButton).gameObject;
            return prefab;
        }

        /// <summary>
        /// A popup for GenericPopup nodes: a dialog whose title, text and buttons are the prefab's
        /// own, each button reporting its index.
        /// </summary>
        public static GameObject Popup(string name, string titleTerm, string textTerm, params string[] buttonTerms)
        {
            var prefab = LaunchPrefabs.Sequence<GenericPopupSequence>(name);
            var sequence = prefab.GetComponent<GenericPopupSequence>();
            // The dialog gets one button per term, so a call with no button terms yields a dialog
            // without buttons; Views.Texts then fills the title, the text and each button in
            // order.
            sequence.dialogUI = Views.Dialog(prefab.transform, "Dialog", buttonTerms.Length);
            Views.Texts(sequence.dialogUI.transform, titleTerm, textTerm, buttonTerms);
            return prefab;
        }

        /// <summary>
        /// LLMWait: the loading dialog shown while a reply is awaited.
        /// </summary>
        public static GameObject LLMWait()
        {
            var prefab = LaunchPrefabs.Sequence<LLMWaitSequence>("LLMWait");
            // loadingUI is assigned by name through Views.Set, so it may be a non-public field of
            // LLMWaitSequence.
            Views.Set(prefab.GetComponent<LLMWaitSequence>(), "loadingUI", Views.Dialog(prefab.transform, "Loading", 0));
            return prefab;
        }

        /// <summary>
        /// The chat controller that ControllerSpawnerNode puts under "Controllers": its recording
        /// UI with the status label, the speak and finish buttons and their terms.
        /// </summary>
        public static GameObject ChatController()
        {
            // A plain prefab, not a sequence: ChatController is a component added to it directly.
            var prefab = Views.Prefab("ChatController");
            var controller = prefab.AddComponent<ChatController>();
            var dialog = Views.Dialog(prefab.transform, "ChatUI", 0);
            var ui = dialog.gameObject.AddComponent<ChatRecordingUI>();
            Views.Set(ui, "dialogUI", dialog);
            var animator = dialog.gameObject.AddComponent<Animator>();
            // The label's animations set its text as they play (an animation event).
            foreach (string trigger in new[] { "ShowLabel", "UpdateLabel", "ShowMicrophone" })
                animator.AddEvent(trigger, 0.1f, nameof(ChatRecordingUI.UpdateLabelText));
            // The UI gets the same Animator that carries the label events, so the triggers it
            // plays reach UpdateLabelText.
            Views.Set(ui, "controllerAnimator", animator);
            Views.Set(ui, "statusLabel", dialog.transform.Find("Description").GetComponent<TextMeshProUGUI>());
            Views.Set(ui, "recordChatButton", Views.Button(dialog.transform, "Speak", ""));
            Views.Set(ui, "finishChatButton", Views.Button(dialog.transform, "Finish", ""));
            // Each status fills the field "<state>Iloc" with a term; for example "thinking" sets
            // thinkingIloc to "chat/status/thinking".
            foreach (string state in new[] { "default", "record", "recording", "thinking", "speaking", "finishing" })
                Views.Set(ui, state + "Iloc", "chat/status/" + state);
            Views.Set(ui, "speakButtonIloc", "chat/button/speak");
            Views.Set(ui, "stopButtonIloc", "chat/button/stop");
            Views.Set(ui, "finishButtonIloc", "chat/button/finish");
            // The controller reaches every view only through this ChatRecordingUI reference.
            Views.Set(controller, "chatRecordingUI", ui);
            return prefab;
        }

        /// <summary>
        /// LLMConversation: the conversation panel (status, help, speak and exit buttons, an icon
        /// per action) and a handler prefab for each action.
        /// </summary>
        public static GameObject LLMConversation()
        {
            var prefab = LaunchPrefabs.Sequence<LLMConversationSequence>("LLMConversation");
            var sequence = prefab.GetComponent<LLMConversationSequence>();
            var dialog = Views.Dialog(prefab.transform, "Conversation", 0);
            var ui = dialog.gameObject.AddComponent<LLMConversationUI>();
            Views.Set(ui, "canvasGroup", dialog.GetComponent<CanvasGroup>());
            Views.Set(ui, "statusText", dialog.transform.Find("Description").GetComponent<TextMeshProUGUI>());
            Views.Set(ui, "helpMeButton", Views.Button(dialog.transform, "Help", Localisation.GetText("dialog/llmConversationUI/button/help")));
            Views.Set(ui, "actionButton", Views.Button(dialog.transform, "Action", ""));
            Views.Set(ui, "exitButton", Views.Button(dialog.transform, "Exit", Localisation.GetText("dialog/llmConversationUI/button/exit")));
            var icons = new List<LLMConversationSequence.ActionSetup>();
            // Icons exist only for Apicall and Record. The enum's name goes into both the object
            // name and the term, so Record gives "RecordIcon" with the text of
            // "dialog/llmConversationUI/icon/Record".
            foreach (var type in new[] { ConversationActionType.Apicall, ConversationActionType.Record })
                icons.Add(new LLMConversationSequence.ActionSetup { type = type, gameObject = Views.Text(dialog.transform, type + "Icon", Localisation.GetText("dialog/llmConversationUI/icon/" + type)).gameObject });
            Views.Set(ui, "icons", icons);
            Views.Set(sequence, "dialogUI", dialog);
            Views.Set(sequence, "llmConversationUI", ui);
            // An empty "Handlers" child of the prefab is passed as the container for the handlers.
            Views.Set(sequence, "handlersContainer", Views.Object("Handlers", prefab.transform).transform);
            // One ActionSetup per action type listed here; HelpScreen, ScriptedPlayer and
            // DynamicPlayer get handlers but no icon.
            Views.Set(sequence, "handlers", new List<LLMConversationSequence.ActionSetup>
            {
                Handler<LLMConversationApiCallHandler>(ConversationActionType.Apicall),
                Handler<LLMConversationScriptPlayerHandler>(ConversationActionType.ScriptedPlayer),
                Handler<LLMConversationDynamicPlayerHandler>(ConversationActionType.DynamicPlayer),
                RecordHandler(),
                HelpScreenHandler(),
            });
            return prefab;
        }

        /// <summary>
        /// Each handler is a separate prefab named after its type, such as "ApicallHandler",
        /// holding just the component T; the returned setup pairs that type with the prefab.
        /// </summary>
        static LLMConversationSequence.ActionSetup Handler<T>(ConversationActionType type) where T : Component
        {
            var prefab = Views.Prefab(type + "Handler");
            prefab.AddComponent<T>();
            return new LLMConversationSequence.ActionSetup { type = type, gameObject = prefab };
        }

        /// <summary>
        /// The record handler with the type-in form used when voice alternative input is on.
        /// </summary>
        static LLMConversationSequence.ActionSetup RecordHandler()
        {
            var setup = Handler<LLMConversationRecordHandler>(ConversationActionType.Record);
            // Fetches the LLMConversationRecordHandler that Handler just added, so the form can be
            // wired into it.
            var handler = setup.gameObject.GetComponent<LLMConversationRecordHandler>();
            // The type-in form is a dialog nested inside the handler prefab, with
            // FreeformTypeInFormHandler on the dialog itself.
            var form = Views.Dialog(setup.gameObject.transform, "TypeIn", 0);
            var typeIn = form.gameObject.AddComponent<FreeformTypeInFormHandler>();
            typeIn.panelTitleText = form.transform.Find("Title").GetComponent<TextMeshProUGUI>();
            // The placeholder text is created under the input field, not under the form.
            var field = Views.Add<TMP_InputField>(form.transform, "Answer");
            Views.Set(typeIn, "typeInInputField", field);
            Views.Set(typeIn, "placeHolderText", Views.Text(field.transform, "Placeholder"));
            Views.Set(typeIn, "submitButtonUI", Views.Button(form.transform, "Submit", Localisation.GetText("SUBMIT")));
            // The handler gets both the form's dialog and its form handler, assigned by field
            // name.
            Views.Set(handler, "typeInDialogUI", form);
            Views.Set(handler, "freeformTypeInFormHandler", typeIn);
            return setup;
        }

        /// <summary>
        /// The help handler: a dialog of tip pages (title and description each) with its
        /// pagination and close button.
        /// </summary>
        static LLMConversationSequence.ActionSetup HelpScreenHandler()
        {
            // Builds the HelpScreen handler the same way as the others, then adds its dialog
            // below.
            var setup = Handler<LLMConversationHelpScreenHandler>(ConversationActionType.HelpScreen);
            var handler = setup.gameObject.GetComponent<LLMConversationHelpScreenHandler>();
            var dialog = Views.Dialog(setup.gameObject.transform, "Help", 0);
            // Pages go into a "Pages" container under the dialog; the same container is handed to
            // the pagination.
            var pages = Views.Object("Pages", dialog.transform).transform;
            // The tip page is its own prefab outside the dialog, with a CanvasGroup and Title and
            // Description texts.
            var page = Views.Prefab("TipPage");
            page.AddComponent<CanvasGroup>();
            Views.Text(page.transform, "Title");
            Views.Text(page.transform, "Description");
            Views.Set(handler, "dialogUI", dialog);
            Views.Set(handler, "pagePrefab", page);
            Views.Set(handler, "pagesContainer", pages);
            Views.Set(handler, "pagination", ContentSelectionPrefabs.Pagination(dialog.transform, pages));
            Views.Set(handler, "closeButton", Views.Button(dialog.transform, "Close", Localisation.GetText("CLOSE")));
            return setup;
        }

        /// <summary>
        /// The analysis review with the coach's panels added: the feedback and the model answer,
        /// each with its rating buttons, sent when the panel closes.
        /// </summary>
        public static GameObject CoachReview()
        {
            var prefab = AnalysisPrefabs.AnalysisReview();
            // The true argument also finds the UI when its object is inactive.
            var review = prefab.GetComponentInChildren<GenericAdvancedAnalysisUI>(true);
            // Copies the review's existing panel prefabs and appends the feedback and model-answer
            // panels after them; each call builds new panel prefabs.
            review.panelPrefabs = new List<GameObject>(review.panelPrefabs) { CoachPanel<LLMFeedbackPanelUI>("FeedbackPanel"), CoachPanel<LLMModelAnswerPanelUI>("ModelAnswerPanel") }.ToArray();
            return prefab;
        }

        static GameObject CoachPanel<T>(string name) where T : Component
        {
            var prefab = Views.Prefab(name);
            // The panel root gets a CanvasGroup before its panel component T is added.
            prefab.AddComponent<CanvasGroup>();
            var panel = prefab.AddComponent<T>();
            Views.Set(panel, "titleText", Views.Text(prefab.transform, "Title"));
            Views.Set(panel, "descriptionText", Views.Text(prefab.transform, "Description"));
            // The rating block is a child object carrying LLMFeedbackUI, with a question text and
            // three buttons wired to its click methods.
            var rating = Views.Add<LLMFeedbackUI>(prefab.transform, "Rating");
            Views.Text(rating.transform, "Question", Localisation.GetText("llm/rating/question"));
            Views.Button(rating.transform, "ThumbsUp", Localisation.GetText("llm/rating/up"), rating.ThumbsUpClicked);
            Views.Button(rating.transform, "ThumbsDown", Localisation.GetText("llm/rating/down"), rating.ThumbsDownClicked);
            Views.Button(rating.transform, "Inappropriate", Localisation.GetText("llm/rating/inappropriate"), rating.InappropriateClicked);
            // LLMUserFeedbackUI is written with this exact capitalisation, since Views.Set matches
            // the field by its name.
            Views.Set(panel, "LLMUserFeedbackUI", rating);
            Views.Set(panel, "backButton", Views.Button(prefab.transform, "Back", ""));
            return prefab;
        }
    }
}
