/*
 * Builds the content selection prefab in code and returns it. Sequence makes the root with its
 * ContentSelectionSequence, the animated frame, the panel holder and the loading panel, then pairs
 * each PanelType with a prefab from its own builder. The builders share helpers: PanelPrefab makes
 * the panel root, Listing adds the header and paged card area, Card makes a clickable card, and
 * Progress, Status and Gauge add widgets to a card. Every field goes through Views.Set by name, so
 * each component must be added before a field is set on it. CheckpointMenu and AvatarMenu are
 * public and fill a GameObject the caller passes in.
 */
using System.Collections.Generic;
using Mibeza.Content;
using Mibeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The content selection sequence and the prefabs of its panels, one per panel type that the
    /// selection can reach: the categories, the series and their modules, the flat module list,
    /// the courses and their units, a unit's checkpoints and the avatar choice.
    /// </summary>
    public static class ContentSelectionPrefabs
    {
        /// <summary>
        /// All eight panel prefabs are built while this runs, not when a panel is first shown. The
        /// sequence gets them as a list of PanelSetup entries, with each panel type listed once.
        /// </summary>
        public static GameObject Sequence()
        {
            var prefab = Views.Prefab("ContentSelection");
            var sequence = prefab.AddComponent<ContentSelectionSequence>();
            // The frame closes with its animation, during which the loading panel's fade-out gives
            // the menus back.
            var frame = Views.Dialog(prefab.transform, "ContentSelectionFrame", 0);
            // The close animation's event fires at 0.6, while the open event is fixed at 0.1
            // inside Animated.
            Animated(frame, 0.6f);
            Views.Set(sequence, "dialogUI", frame);
            // The Panels child is a plain holder with no components added here. The sequence only
            // gets a reference to its transform.
            Views.Set(sequence, "panelHolder", Views.Object("Panels", prefab.transform).transform);
            var loading = Views.Panel(prefab.transform, "Loading", false);
            // The loading text is looked up once, when the prefab is built, and passed in as a
            // string.
            Views.Text(loading.transform, "Text", Localisation.GetText("LOADING"));
            Views.Set(sequence, "loadingPanel", loading);
            // Modules and ModulesFlat come from the same builder and differ only in the handler
            // type and the root's name.
            var panels = new List<ContentSelectionSequence.PanelSetup>
            {
                Panel(PanelType.Categories, Categories()),
                Panel(PanelType.Series, Series()),
                Panel(PanelType.Modules, Modules<ModuleSelectorHandler>("Modules")),
                Panel(PanelType.ModulesFlat, Modules<ModuleFlatSelectorHandler>("ModulesFlat")),
                Panel(PanelType.Courses, Courses()),
                Panel(PanelType.Units, Units()),
                Panel(PanelType.Checkpoints, Checkpoints()),
                Panel(PanelType.AvatarSelection, AvatarSelection()),
            };
            Views.Set(sequence, "panels", panels);
            return prefab;
        }

        /// <summary>
        /// A popup's animator: its open and its close animation (of that length) each end with the
        /// event that tells the popup the animation is over.
        /// </summary>
        public static void Animated(PopupUI popup, float close)
        {
            var animator = popup.gameObject.AddComponent<Animator>();
            // Both events name the popup's completion method through nameof, so renaming that
            // method on PopupUI keeps these strings in step. Open always ends its event at 0.1;
            // only Close takes a caller's length.
            animator.AddEvent("Open", 0.1f, nameof(PopupUI.AnimationEvent_OnAnimationComplete));
            animator.AddEvent("Close", close, nameof(PopupUI.AnimationEvent_OnAnimationComplete));
            // The animator sits on the popup's own GameObject, and the popup gets a reference to
            // it in its animator field.
            Views.Set(popup, "animator", animator);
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
            // The handler is added last. Callers fetch it afterwards with GetComponent<THandler>,
            // because this method returns only the GameObject.
            var prefab = Views.Prefab(name);
            prefab.AddComponent<CanvasGroup>();
            prefab.AddComponent<UIWindow>();
            prefab.AddComponent<THandler>();
            return prefab;
        }

        /// <summary>
        /// A panel's back button, a serialized field of its handler.
        /// </summary>
        static void Back(GameObject prefab, Component handler)
        {
            // No click callback is passed here, unlike the pagination buttons and the checkpoint
            // menu's buttons. The handler only receives the button.
            Views.Set(handler, "backButton", Views.Button(prefab.transform, "Back", Localisation.GetText("BACK")));
        }

        /// <summary>
        /// Pages turned one at a time, or (columns > 0) that many columns in view, scrolled one
        /// column at a time.
        /// </summary>
        public static Pagination Pagination(Transform parent, Transform pageHolder, int columns = 0)
        {
            var pagination = Views.Add<Pagination>(parent, "Pagination");
            Views.Set(pagination, "pageHolder", pageHolder);
            // The two flags are set from columns. With columns 0, pageTurning is true, column
            // scrolling is false and maxGroupSizePerPage is 0. With columns 3, as the avatar menu
            // passes, pageTurning is false, column scrolling is true and the size is 3. A negative
            // value turns both flags off.
            Views.Set(pagination, "pageTurning", columns == 0);
            Views.Set(pagination, "useColumnScrolling", columns > 0);
            pagination.maxGroupSizePerPage = columns;
            // Previous and Next are bound to the pagination's own press methods, so the buttons
            // work without the panel's handler.
            Views.Set(pagination, "previousButton", Views.Button(pagination.transform, "Previous", "<", pagination.Press_PreviousButton));
            Views.Set(pagination, "nextButton", Views.Button(pagination.transform, "Next", ">", pagination.Press_NextButton));
            // Delimiters are placed under the pagination object itself, beside its two buttons.
            Views.Set(pagination, "delimiterHolder", pagination.transform);
            Views.Set(pagination, "delimiterParentPrefab", Views.Prefab("Delimiters"));
            // The delimiter is its own small prefab with only an Image. It is separate from the
            // Delimiters parent prefab.
            var delimiter = Views.Prefab("Delimiter");
            delimiter.AddComponent<Image>();
            Views.Set(pagination, "delimiterPrefab", delimiter);
            return pagination;
        }

        /// <summary>
        /// A page of cards, as pagination turns them.
        /// </summary>
        static GameObject Page(string name)
        {
            var page = Views.Prefab(name);
            // The CanvasGroup lets each page be shown or hidden as a group. Pagination turns whole
            // pages, not single cards.
            page.AddComponent<CanvasGroup>();
            return page;
        }

        /// <summary>
        /// A listing panel's title and description, and its cards on pages that its pagination
        /// turns, set in the fields of the UI's own names.
        /// </summary>
        static void Listing(GameObject prefab, Component ui, string title, string description, string holder, string page)
        {
            // The field names come from the caller because the UIs name their fields differently.
            // Series uses "title" and "container", Modules uses "titleText" and
            // "moduleCardHolder", and Units uses "titleText" and "descriptionText".
            Views.Set(ui, title, Views.Text(prefab.transform, "Title"));
            Views.Set(ui, description, Views.Text(prefab.transform, "Description"));
            // One Cards object is both the UI's card holder and the pagination's pageHolder. Pages
            // made for the cards are therefore the ones the pagination turns.
            var cards = Views.Object("Cards", prefab.transform).transform;
            Views.Set(ui, holder, cards);
            Views.Set(ui, "pagination", Pagination(prefab.transform, cards));
            // Every listing's page prefab is named "Page". Courses builds its own CoursePage
            // instead of calling Listing.
            Views.Set(ui, page, Page("Page"));
        }

        /// <summary>
        /// A clickable card with the texts that its item component fills in.
        /// </summary>
        static GameObject Card<T>(string name, out T item) where T : Component
        {
            var card = Views.Prefab(name);
            // The Image is added before the Button and BSButton, so the card has a graphic when it
            // is clicked.
            card.AddComponent<Image>();
            card.AddComponent<Button>();
            card.AddComponent<Mibeza.Utility.BSButton>();
            card.AddComponent<CanvasGroup>();
            // The item component is added last and returned through out. The caller can then set
            // the item's text fields on the same card.
            item = card.AddComponent<T>();
            return card;
        }

        static ProgressBarUI Progress(Transform card)
        {
            var progress = Views.Add<ProgressBarUI>(card, "Progress");
            Views.Set(progress, "text", Views.Text(progress.transform, "Text"));
            Views.Set(progress, "bar", Views.Object("Bar", progress.transform));
            // Find("Bar") looks up the child that the line above creates. Swapping these two lines
            // would make the fill's parent lookup come back empty.
            Views.Set(progress, "fillBar", Views.Add<Image>(progress.transform.Find("Bar"), "Fill"));
            return progress;
        }

        /// <summary>
        /// A card's state: play, download, complete, locked, an update needed or an empty pathway.
        /// </summary>
        static StatusUI Status(Transform card)
        {
            var status = Views.Add<StatusUI>(card, "Status");
            Views.Set(status, "text", Views.Text(status.transform, "Text"));
            Views.Set(status, "image", Views.Add<Image>(status.transform, "Icon"));
            var setups = new List<StatusUI.StatusSetup>();
            // Each value of the Status enum gets one setup, so a new enum value is covered without
            // edits here. The label ID is "status/" plus the lowercased name, so a value named
            // Play gives "status/play".
            foreach (StatusUI.Status state in System.Enum.GetValues(typeof(StatusUI.Status)))
                setups.Add(new StatusUI.StatusSetup { status = state, labelID = "status/" + state.ToString().ToLower() });
            Views.Set(status, "statusSetupList", setups);
            return status;
        }

        static GaugeUI Gauge(Transform card)
        {
            // The gauge object is named "Download". It holds a fill image and a text.
            var gauge = Views.Add<GaugeUI>(card, "Download");
            Views.Set(gauge, "fillImage", Views.Add<Image>(gauge.transform, "Fill"));
            Views.Set(gauge, "text", Views.Text(gauge.transform, "Text"));
            return gauge;
        }

        static GameObject Categories()
        {
            var prefab = PanelPrefab<CategorySelectorHandler>("Categories");
            var ui = prefab.AddComponent<CategorySelectionUI>();
            // Categories sets its title and description directly instead of calling Listing. This
            // panel has no pagination; its cards go into a plain Categories container.
            Views.Set(ui, "title", Views.Text(prefab.transform, "Title"));
            Views.Set(ui, "description", Views.Text(prefab.transform, "Description"));
            Views.Set(ui, "contentContainer", Views.Object("Categories", prefab.transform).transform);
            // The ContentUnavailable object carries a localised no-content message. The UI gets it
            // through contentUnavailableObject.
            var unavailable = Views.Object("ContentUnavailable", prefab.transform).transform;
            Views.Text(unavailable, "Text", Localisation.GetText("errors/noContent/text"));
            Views.Set(ui, "contentUnavailableObject", unavailable);
            var card = Card<CategoryItem>("CategoryCard", out var item);
            Views.Set(item, "title", Views.Text(card.transform, "Title"));
            Views.Set(item, "subtitle", Views.Text(card.transform, "Subtitle"));
            Views.Set(item, "description", Views.Text(card.transform, "Description"));
            Views.Set(item, "icon", Views.Add<Image>(card.transform, "Icon"));
            // The icon mapping is an empty array, so no panel type has an icon of its own here.
            Views.Set(item, "icons", new CategoryItem.PanelTypeIconMapping[0]);
            Views.Set(ui, "categoryButtonPrefab", card);
            // The same list instance is set for both self-serve and class categories. A change to
            // one at run time would show in the other.
            var categories = new List<PanelType> { PanelType.ModulesFlat, PanelType.Modules, PanelType.Courses };
            Views.Set(ui, "selfServeCategories", categories);
            Views.Set(ui, "classCategories", categories);
            var handler = prefab.GetComponent<CategorySelectorHandler>();
            // This panel has no back button. Its handler gets a sign-in button labelled with the
            // pincode text instead.
            Views.Set(handler, "pincodeButton", Views.Button(prefab.transform, "SignIn", Localisation.GetText("menu/pincode")));
            return prefab;
        }

        static GameObject Series()
        {
            var prefab = PanelPrefab<SeriesSelectorHandler>("Series");
            var ui = prefab.AddComponent<SeriesSelectionUI>();
            // These four names are SeriesSelectionUI's fields for title, description, card holder
            // and page prefab.
            Listing(prefab, ui, "title", "description", "container", "seriesPagePrefab");
            var card = Card<SeriesItem>("SeriesCard", out var item);
            Views.Set(item, "title", Views.Text(card.transform, "Title"));
            Views.Set(item, "description", Views.Text(card.transform, "Description"));
            Views.Set(item, "progressBarUI", Progress(card.transform));
            Views.Set(ui, "seriesCardPrefab", card);
            Back(prefab, prefab.GetComponent<SeriesSelectorHandler>());
            return prefab;
        }

        /// <summary>
        /// The module cards of a series (Modules) or of every demo unit (ModulesFlat).
        /// </summary>
        static GameObject Modules<THandler>(string name) where THandler : Component
        {
            var prefab = PanelPrefab<THandler>(name);
            var ui = prefab.AddComponent<ModuleSelectionUI>();
            Listing(prefab, ui, "titleText", "description", "moduleCardHolder", "modulePagePrefab");
            // UnitCard is called once per Modules build, so Modules and ModulesFlat each get a
            // separate card prefab.
            Views.Set(ui, "moduleCardPrefab", UnitCard());
            Back(prefab, prefab.GetComponent<THandler>());
            return prefab;
        }

        /// <summary>
        /// A unit's card: title, description, duration, state, progress, download gauge, start and
        /// restart.
        /// </summary>
        static GameObject UnitCard()
        {
            var card = Card<LargeUnitItem>("UnitCard", out var item);
            Views.Set(item, "titleText", Views.Text(card.transform, "Title"));
            Views.Set(item, "descriptionText", Views.Text(card.transform, "Description"));
            Views.Set(item, "durationText", Views.Text(card.transform, "Duration"));
            Views.Set(item, "image", Views.Add<Image>(card.transform, "Image"));
            // The captions icon is only an Image here. Nothing in this method sets when it shows.
            Views.Set(item, "captionsAvailableIcon", Views.Add<Image>(card.transform, "Captions"));
            Views.Set(item, "statusUI", Status(card.transform));
            Views.Set(item, "progressBarUI", Progress(card.transform));
            Views.Set(item, "downloadGaugeUI", Gauge(card.transform));
            Views.Set(item, "startButton", Views.Button(card.transform, "Start", Localisation.GetText("START")));
            Views.Set(item, "restartButton", Views.Button(card.transform, "Restart", Localisation.GetText("RESTART")));
            return card;
        }

        static GameObject Courses()
        {
            var prefab = PanelPrefab<CourseSelectorHandler>("Courses");
            var ui = prefab.AddComponent<CourseSelectionUI>();
            Views.Set(ui, "title", Views.Text(prefab.transform, "Title"));
            Views.Set(ui, "description", Views.Text(prefab.transform, "Description"));
            var tabs = Views.Add<TabUI>(prefab.transform, "Tabs");
            // The tab buttons and the tab pages are two children of the TabUI object. Each tab
            // button prefab carries one Text child.
            Views.Set(tabs, "tabParent", Views.Object("TabButtons", tabs.transform).transform);
            var tab = Views.Prefab("Tab");
            tab.AddComponent<Image>();
            tab.AddComponent<Button>();
            tab.AddComponent<Mibeza.Utility.BSButton>();
            Views.Text(tab.transform, "Text");
            Views.Set(tabs, "tabPrefab", tab);
            var pages = Views.Object("TabPages", tabs.transform).transform;
            Views.Set(tabs, "tabPageContainer", pages);
            Views.Set(tabs, "tabPagePrefab", Views.Prefab("TabPage"));
            // The pagination turns the TabPages container, not a Cards object. The same pagination
            // instance is given to both the TabUI and the CourseSelectionUI.
            var pagination = Pagination(prefab.transform, pages);
            Views.Set(tabs, "pagination", pagination);
            Views.Set(ui, "tabUI", tabs);
            Views.Set(ui, "pagination", pagination);
            Views.Set(ui, "coursePagePrefab", Page("CoursePage"));
            var card = Card<CourseItem>("CourseCard", out var item);
            Views.Set(item, "title", Views.Text(card.transform, "Title"));
            Views.Set(item, "description", Views.Text(card.transform, "Description"));
            Views.Set(item, "progressBarUI", Progress(card.transform));
            Views.Set(item, "statusUI", Status(card.transform));
            Views.Set(ui, "courseButtonPrefab", card);
            Back(prefab, prefab.GetComponent<CourseSelectorHandler>());
            return prefab;
        }

        static GameObject Units()
        {
            var prefab = PanelPrefab<CourseUnitSelectorHandler>("Units");
            var ui = prefab.AddComponent<CourseUnitSelectionUI>();
            Listing(prefab, ui, "titleText", "descriptionText", "container", "unitPagePrefab");
            // This card is named "UnitCard" like the one UnitCard builds, but it carries a
            // CourseUnitItem. The name alone does not tell the two apart.
            var card = Card<CourseUnitItem>("UnitCard", out var item);
            Views.Set(item, "orderLabel", Views.Text(card.transform, "Order"));
            Views.Set(item, "title", Views.Text(card.transform, "Title"));
            Views.Set(item, "description", Views.Text(card.transform, "Description"));
            Views.Set(item, "image", Views.Add<Image>(card.transform, "Image"));
            Views.Set(item, "statusUI", Status(card.transform));
            Views.Set(item, "statusLabel", Views.Text(card.transform, "State"));
            Views.Set(item, "downloadGaugeUI", Gauge(card.transform));
            // This Animator gets no events, unlike the one Animated sets up. It is only handed to
            // the item.
            Views.Set(item, "animator", card.AddComponent<Animator>());
            Views.Set(ui, "unitButtonPrefab", card);
            Back(prefab, prefab.GetComponent<CourseUnitSelectorHandler>());
            return prefab;
        }

        static GameObject Checkpoints()
        {
            var prefab = PanelPrefab<CheckpointSelectorHandler>("Checkpoints");
            // Here the handler and the selection UI sit on separate objects: the handler on the
            // panel root and the UI on a child. CheckpointMenu fills that child.
            var ui = Views.Object("CheckpointSelection", prefab.transform, false);
            CheckpointMenu(ui);
            return prefab;
        }

        /// <summary>
        /// A unit's checkpoint menu: title, the cards on pages, the back and close buttons (both
        /// leave the menu as the cross does).
        /// </summary>
        public static CheckpointSelectionUI CheckpointMenu(GameObject go)
        {
            go.AddComponent<CanvasGroup>();
            var ui = go.AddComponent<CheckpointSelectionUI>();
            Views.Set(ui, "titleText", Views.Text(go.transform, "Title"));
            var pages = Views.Object("Pages", go.transform).transform;
            // CheckpointPage is a template that groups cards, and cardsPerParent puts four cards
            // in each one. Its CanvasGroup lets a whole group fade as one.
            var parent = Views.Prefab("CheckpointPage").transform;
            parent.gameObject.AddComponent<CanvasGroup>();
            var card = Views.Prefab("CheckpointCard");
            card.AddComponent<Image>();
            card.AddComponent<Button>();
            card.AddComponent<Mibeza.Utility.BSButton>();
            var item = card.AddComponent<CheckpointItemUI>();
            Views.Set(item, "titleText", Views.Text(card.transform, "Title"));
            Views.Set(item, "checkpointNumberText", Views.Text(card.transform, "Number"));
            Views.Set(item, "stateText", Views.Text(card.transform, "State"));
            Views.Set(item, "icon", Views.Add<Image>(card.transform, "Icon"));
            Views.Set(item, "border", card.GetComponent<Image>());
            // The progress slider is a Slider, not the ProgressBarUI used on other cards.
            Views.Set(item, "percentageSlider", Views.Add<Slider>(card.transform, "Progress"));
            var menu = new CheckpointSelectionUI.CheckpointMenuTypeClass
            {
                checkpointCardPrefab = card,
                checkpointCardParent = parent,
                checkpointsPageHolder = pages,
                pagination = Pagination(go.transform, pages),
                optionalObjects = new List<Transform>(),
                cardsPerParent = 4,
            };
            // The menu is appended to the UI's public checkpointMenuTypes list instead of
            // replacing it. This builder adds exactly one entry.
            ui.checkpointMenuTypes.Add(menu);
            // Close and Back both call Press_CrossButton. Close is labelled "X" and Back uses the
            // localised BACK text.
            Views.Set(ui, "closeButton", Views.Button(go.transform, "Close", "X", ui.Press_CrossButton).gameObject);
            Views.Set(ui, "backButton", Views.Button(go.transform, "Back", Localisation.GetText("BACK"), ui.Press_CrossButton).gameObject);
            return ui;
        }

        static GameObject AvatarSelection()
        {
            var prefab = PanelPrefab<AvatarSelectorHandler>("AvatarSelection");
            AvatarMenu(Views.Object("AvatarSelectionUI", prefab.transform, false));
            return prefab;
        }

        /// <summary>
        /// The avatar menu: the avatars two to a column on pages, a highlight on the chosen one,
        /// title, instructions, back and select; built inactive (it wakes when populated).
        /// </summary>
        public static AvatarSelectionUI AvatarMenu(GameObject go)
        {
            go.AddComponent<CanvasGroup>();
            // A PopupUI is added, but this method sets up no animator for it, unlike Sequence does
            // through Animated.
            go.AddComponent<PopupUI>();
            var ui = go.AddComponent<AvatarSelectionUI>();
            Views.Set(ui, "titleText", Views.Text(go.transform, "Title", Localisation.GetText("settings/userProfile/pickAvatar/header")));
            Views.Set(ui, "instructionsText", Views.Text(go.transform, "Instructions", Localisation.GetText("settings/userProfile/pickAvatar/text")));
            var columns = Views.Object("Columns", go.transform).transform;
            columns.gameObject.AddComponent<CanvasGroup>();
            Views.Set(ui, "columnParent", columns);
            // The column prefab has one VerticalGroup child. The UI fills that child with avatar
            // items at run time.
            var column = Views.Prefab("Column");
            column.AddComponent<CanvasGroup>();
            Views.Object("VerticalGroup", column.transform);
            Views.Set(ui, "columnPrefab", column);
            var avatar = Views.Prefab("Avatar");
            avatar.AddComponent<Image>();
            avatar.AddComponent<Button>();
            avatar.AddComponent<Mibeza.Utility.BSButton>();
            Views.Add<Image>(avatar.transform, "Mask");
            // Mask is created first so that Find can place AvatarImage under it. Swapping these
            // two lines would break the lookup.
            Views.Add<Image>(avatar.transform.Find("Mask"), "AvatarImage");
            Views.Set(ui, "itemPrefab", avatar);
            var highlight = Views.Add<Image>(go.transform, "Highlight");
            highlight.gameObject.AddComponent<CanvasGroup>();
            // The UI receives the highlight's RectTransform, not its Image.
            Views.Set(ui, "highlightRectTransform", highlight.GetComponent<RectTransform>());
            // Passing 3 makes this pagination scroll by column, with three columns in view.
            Views.Set(ui, "pagination", Pagination(go.transform, columns, 3));
            Views.Set(ui, "backButton", Views.Button(go.transform, "Back", Localisation.GetText("BACK")));
            Views.Set(ui, "selectButton", Views.Button(go.transform, "Select", Localisation.GetText("SELECT")));
            // The loading object is assigned straight to the public loadingUI field, without going
            // through Views.Set.
            var loading = Views.Object("Loading", go.transform, false);
            Views.Text(loading.transform, "Text", Localisation.GetText("LOADING"));
            ui.loadingUI = loading;
            return ui;
        }
    }
}
