using System.Collections.Generic;
using Mibeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Mibeza.Startup
{
    /// <summary>
    /// The demo units of content and modules: a talk in two parts with checkpoints, a skippable
    /// warm-up and a summary; a unit whose scenario the user picks from the customisations; a
    /// presentation with the user's slides; the avatar choice; and a unit that is not yet on the
    /// device.
    /// </summary>
    public static partial class DemoContent
    {
        // The download size of the unit that is not on the device, in bytes.
        const long DownloadSize = 24000000;

        static partial void AddContentUnits(List<UnitInfo> units, SequenceBank sequences)
        {
            Bank(sequences, "GetCurrentUniqueUnitCustomisation", CustomisationLoader);
            Bank(sequences, "PresentationSlidesSelection", SlidesSelection);
            Bank(sequences, "AvatarSelection", AvatarChoice);
            units.Add(Unit("demo-stages", Demos, Stages, duration: 10));
            units.Add(Unit("demo-scenario-choice", Demos, ScenarioChoice));
            units.Add(Unit("demo-slides", Demos, Slides));
            units.Add(Unit("demo-avatar", Demos, AvatarUnit, duration: 2));
            units.Add(Unit("demo-download", Demos, Download, duration: 3));
            Addressables.RegisterDownload(Guid("demo-download"), DownloadSize);
        }

        /// <summary>
        /// A talk in two parts, each a checkpoint on the menu: the warm-up (a sub-graph that the
        /// menu can skip) and the talk; its end is the last checkpoint (the unit's last half), then
        /// the session stops and the summary shows.
        /// </summary>
        static Scenario Stages()
        {
            var scenario = NewScenario(out var graph);
            var warmup = Checkpoint(graph, "warmup", "1", 10);
            var part = Node<SubGraphNode>(graph, "WarmUp");
            part.subGraph = WarmUp();
            var talk = Checkpoint(graph, "talk", "2", 40);
            var speak = Popup(graph, "Talk", "demo-stages/talk");
            var complete = Checkpoint(graph, "complete", "3", 50);
            complete.appearsOnMenu = false;
            var stop = Node<StopSessionNode>(graph, "StopSession");
            var summary = Node<GenericStepNode>(graph, "Summary");
            summary.prefab = Summary();

            Link(Node<StartNode>(graph, "Start"), "exit", warmup);
            var warmupDone = Node<CompleteCurrentCheckpointNode>(graph, "WarmUpDone");
            var talkDone = Node<CompleteCurrentCheckpointNode>(graph, "TalkDone");
            Link(warmup, "exit", part);
            Link(part, "exit", warmupDone);
            Link(warmupDone, "exit", talk);
            Link(talk, "exit", speak);
            Link(speak, "exit", talkDone);
            Link(talkDone, "exit", complete);
            Link(complete, "exit", stop);
            Link(stop, "exit", summary);
            Link(summary, "exit", End(graph));
            return scenario;
        }

        static BSNodeGraph WarmUp()
        {
            var graph = ScriptableObject.CreateInstance<BSNodeGraph>();
            graph.name = "demo-stages/warmup";
            graph.allowToSkipGraph = true;
            var breathe = Popup(graph, "Breathe", "demo-stages/breathe");
            var voice = Popup(graph, "Voice", "demo-stages/voice");
            Link(Node<StartNode>(graph, "Start"), "exit", breathe);
            Link(breathe, "exit", voice);
            Link(voice, "exit", End(graph));
            return graph;
        }

        static CheckpointNode Checkpoint(BSNodeGraph graph, string id, string order, float percentage)
        {
            var checkpoint = Node<CheckpointNode>(graph, "Checkpoint " + id);
            checkpoint.id = id;
            checkpoint.orderID = order;
            checkpoint.modulePercentage = percentage;
            checkpoint.percentageType = PercentageType.Relative;
            checkpoint.category = "generic";
            return checkpoint;
        }

        /// <summary>
        /// The user picks one of the unit's customisations; it is loaded and its place and partner
        /// are mapped into the session state, which the next step's text shows.
        /// </summary>
        static Scenario ScenarioChoice()
        {
            var scenario = NewScenario(out var graph);
            var choose = Node<GenericStepNode>(graph, "ChooseScenario");
            choose.prefab = CustomisationsSelection();
            var load = Node<CustomisationLoaderNode>(graph, "LoadScenario");
            var map = Node<CustomisationsMapperNode>(graph, "MapScenario");
            Views.Set(map, "keys", new List<string> { "place", "partner" });
            var meet = Popup(graph, "Meet", "demo-scenario-choice/meet");
            Link(Node<StartNode>(graph, "Start"), "exit", choose);
            Link(choose, "exit", load);
            Link(load, "exit", map);
            Link(map, "exit", meet);
            Link(meet, "exit", End(graph));
            return scenario;
        }

        /// <summary>
        /// Seated before Alex and Sam, the user picks a slide deck (the unit's own or one of their
        /// documents) and gives the talk with it on the screens.
        /// </summary>
        static Scenario Slides()
        {
            var scenario = NewScenario(out var graph);
            scenario.displayAssets = ScriptableObject.CreateInstance<DisplayAssets>();
            scenario.displayAssets.slideDocuments = new[] { SlideDeck("pitch"), SlideDeck("report") };
            var choose = Node<SlidesSelectionNode>(graph, "ChooseSlides");
            Views.Set(choose, "localisationID", "demo-slides/slides");
            var present = AnalysedRecording(graph, "Present", AnswerData("demo-slides/talk"), null);
            Views.Set(present.recording, "useSlides", true);
            var done = Popup(graph, "Presented", "demo-slides/ready");
            CastAlexAndSam(scenario);
            Seated(graph, choose, false);
            Link(choose, "exit", present.start);
            Link(present.stop, "exit", done);
            Link(done, "exit", End(graph));
            return scenario;
        }

        /// <summary>
        /// A deck of the unit's own, in English: a one-page PDF (16:9).
        /// </summary>
        static SlideDocument SlideDeck(string id)
        {
            var pdf = ScriptableObject.CreateInstance<Paroxe.PdfRenderer.PDFAsset>();
            pdf.m_FileContent = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Page >> endobj\n%%EOF\n");
            return new SlideDocument
            {
                id = id,
                hasSpeakerNotes = false,
                pdfDocuments = new[] { new SlideDocumentPerLanguage { languageCode = "en", pdfAsset = pdf } },
            };
        }

        static Scenario AvatarUnit()
        {
            var scenario = NewScenario(out var graph);
            var choose = Node<AvatarSelectionNode>(graph, "ChooseAvatar");
            Views.Set(choose, "backButtonEnabled", false);
            var done = Popup(graph, "Chosen", "demo-avatar/chosen");
            Link(Node<StartNode>(graph, "Start"), "exit", choose);
            Link(choose, "exit", done);
            Link(done, "exit", End(graph));
            return scenario;
        }

        static Scenario Download()
        {
            var scenario = NewScenario(out var graph);
            var hello = Popup(graph, "Downloaded", "demo-download/hello");
            Link(Node<StartNode>(graph, "Start"), "exit", hello);
            Link(hello, "exit", End(graph));
            return scenario;
        }

        /// <summary>
        /// A popup step whose title and text are the terms localisationID/title and
        /// localisationID/text (with the session state filled in), and a Continue button.
        /// </summary>
        static GenericStepNode Popup(BSNodeGraph graph, string name, string localisationID)
        {
            var prefab = LaunchPrefabs.Sequence<GenericPopupSequence>(name);
            var popup = prefab.GetComponent<GenericPopupSequence>();
            popup.dialogUI = Views.Dialog(prefab.transform, "Dialog", 1);
            popup.localisationID = localisationID;
            Continue(popup.dialogUI);
            var texts = popup.dialogUI.gameObject.AddComponent<GPTextHandler>();
            foreach (string field in new[] { "title", "text" })
            {
                var text = popup.dialogUI.transform.Find(field == "title" ? "Title" : "Description").GetComponent<TextMeshProUGUI>();
                texts.textFields.Add(new GPTextHandler.TextFieldClass { translationSuffix = field, textField = text });
            }
            Views.Set(texts, "paginatedTextFields", new List<LinkedTextPages>());
            var node = Node<GenericStepNode>(graph, name);
            node.prefab = prefab;
            return node;
        }

        /// <summary>
        /// The summary at the end of a unit: title, message, what to do and what to avoid, and a
        /// Continue button.
        /// </summary>
        static GameObject Summary()
        {
            var prefab = LaunchPrefabs.Sequence<CompleteScenarioSequence>("Summary");
            var dialog = Views.Dialog(prefab.transform, "Dialog", 1);
            Views.Text(dialog.transform, "Message");
            Views.Text(dialog.transform, "DoList");
            Views.Text(dialog.transform, "DontList");
            Continue(dialog);
            prefab.GetComponent<CompleteScenarioSequence>().dialog = dialog;
            return prefab;
        }

        static void Continue(DialogUI dialog)
        {
            dialog.transform.Find("Button1").GetComponentInChildren<TextMeshProUGUI>(true).text = Localisation.GetText("CONTINUE");
        }

        static DialogUI Loading(Transform parent)
        {
            var loading = Views.Dialog(parent, "Loading", 0);
            loading.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = Localisation.GetText("LOADING");
            return loading;
        }

        /// <summary>
        /// The customisations of the unit as cards, each with its title, description, author and a
        /// button to choose it, one a page; a refresh button fetches them again.
        /// </summary>
        static GameObject CustomisationsSelection()
        {
            var prefab = LaunchPrefabs.Sequence<CustomisationsSelectionSequence>("CustomisationsSelection");
            var sequence = prefab.GetComponent<CustomisationsSelectionSequence>();
            Views.Set(sequence, "loadingUI", Loading(prefab.transform));
            var dialog = Views.Dialog(prefab.transform, "Selection", 0);
            Views.Set(sequence, "selectionDialogUI", dialog);
            var ui = Views.Add<CustomisationsSelectionUI>(dialog.transform, "Customisations");
            Views.Set(sequence, "selectionUI", ui);
            Views.Set(ui, "refreshButton", Views.Button(dialog.transform, "Refresh", Localisation.GetText("REFRESH")));
            var holder = Views.Object("Pages", ui.transform).transform;
            Views.Set(ui, "holder", holder);
            Views.Set(ui, "maxPerPage", 1);
            Views.Set(ui, "pagination", ContentSelectionPrefabs.Pagination(ui.transform, holder));
            var page = Views.Prefab("Page");
            page.AddComponent<CanvasGroup>().alpha = 0f;
            Views.Set(ui, "pagePrefab", page);
            var element = Views.Prefab("Customisation");
            // A card is chosen by its button; its toggle takes no clicks.
            element.AddComponent<UnityEngine.UI.Toggle>().enabled = false;
            var item = element.AddComponent<CustomisationElementUI>();
            Views.Set(item, "title", Views.Text(element.transform, "Title"));
            Views.Set(item, "description", Views.Text(element.transform, "Description"));
            Views.Set(item, "createdBy", Views.Text(element.transform, "CreatedBy"));
            var chip = Views.Object("Chip", element.transform, false);
            Views.Set(item, "chipHolder", chip);
            Views.Set(item, "chipImage", chip.AddComponent<UnityEngine.UI.Image>());
            Views.Set(item, "chipLabel", Views.Text(chip.transform, "Label"));
            Views.Set(item, "button", Views.Button(element.transform, "Choose", ""));
            Views.Set(ui, "elementPrefab", element);
            return prefab;
        }

        static GameObject CustomisationLoader()
        {
            var prefab = LaunchPrefabs.Sequence<GetCurrentUniqueUnitCustomisation>("GetCurrentUniqueUnitCustomisation");
            Views.Set(prefab.GetComponent<GetCurrentUniqueUnitCustomisation>(), "loadingUI", Loading(prefab.transform));
            return prefab;
        }

        static GameObject SlidesSelection()
        {
            var prefab = LaunchPrefabs.Sequence<SlidesSelectionSequence>("PresentationSlidesSelection");
            Views.Set(prefab.GetComponent<SlidesSelectionSequence>(), "slidesSelectionUIPrefab", DocumentBrowser());
            return prefab;
        }

        /// <summary>
        /// The document browser: the decks to choose from (the user's documents and the unit's
        /// own), no slides, and the upload instructions; then the chosen deck's preview to confirm
        /// or pick another.
        /// </summary>
        static GameObject DocumentBrowser()
        {
            var prefab = Views.Prefab("DocumentBrowser");
            var browser = prefab.AddComponent<DocumentBrowserUI>();
            var list = Views.Dialog(prefab.transform, "Browser", 0);
            Views.Set(browser, "browserPanelDialogUI", list);
            var decks = Views.Object("Decks", list.transform);
            decks.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
            Views.Set(browser, "slidesHolder", decks.transform);
            Views.Set(browser, "internalSlideButtonPrefab", Deck("Deck"));
            Views.Set(browser, "userSlideButtonPrefab", Deck("UserDeck"));
            var scrolling = Views.Add<ScrollingWindow>(list.transform, "Scrolling");
            Views.Set(scrolling, "contentHolder", decks.GetComponent<RectTransform>());
            Views.Set(scrolling, "previousButton", Views.Button(scrolling.transform, "Previous", "<"));
            Views.Set(scrolling, "nextButton", Views.Button(scrolling.transform, "Next", ">"));
            Views.Set(browser, "scrollingWindow", scrolling);
            Views.Set(browser, "spinner", Views.Object("Spinner", list.transform, false));
            Views.Set(browser, "noSlidesButton", Views.Button(list.transform, "NoSlides_Button", ""));
            Views.Set(browser, "openUploadPanelButton", Views.Button(list.transform, "AddPresentationButton", ""));

            var upload = Views.Dialog(prefab.transform, "Upload", 0);
            Views.Set(browser, "uploadPanelDialogUI", upload);
            Views.Set(browser, "learnMorePanelButton", Views.Button(upload.transform, "LearnMore", Localisation.GetText("slides/learnMore")));
            Views.Set(browser, "closeUploadPanelButton", Views.Button(upload.transform, "Close", Localisation.GetText("BACK")));

            var preview = Views.Dialog(prefab.transform, "Preview", 0);
            Views.Set(browser, "previewPanelDialogUI", preview);
            var target = Views.Add<SlidePreviewTarget>(preview.transform, "Slide");
            target.content = target.gameObject;
            target.targetRawImage = Views.Add<UnityEngine.UI.RawImage>(target.transform, "targetRawImage").gameObject;
            Views.Set(browser, "slidePreviewTarget", target);
            Views.Set(browser, "confirmUserSlidesSelectionButton", Views.Button(preview.transform, "Confirm", Localisation.GetText("CONTINUE")));
            Views.Set(browser, "pickAnotherButton", Views.Button(preview.transform, "PickAnother", Localisation.GetText("slides/pickAnother")));

            Views.Set(browser, "loadingUI", Loading(prefab.transform));
            return prefab;
        }

        static GameObject Deck(string name)
        {
            var deck = Views.Prefab(name);
            var slide = deck.AddComponent<SlideUI>();
            slide.button = Views.Button(deck.transform, "Button", "");
            slide.slideTitle = Views.Text(slide.button.transform, "Title");
            slide.slideDescription = Views.Text(deck.transform, "Description");
            return deck;
        }

        static GameObject AvatarChoice()
        {
            var prefab = LaunchPrefabs.Sequence<AvatarSelectionSequence>("AvatarSelection");
            var ui = ContentSelectionPrefabs.AvatarMenu(Views.Object("AvatarSelectionUI", prefab.transform, false));
            prefab.GetComponent<AvatarSelectionSequence>().avatarSelectionUI = ui;
            return prefab;
        }
    }
}
