/*
 * Builds the journal popup and the two prefabs its browser clones. Journal makes the DialogUI
 * panel, adds a JournalBrowserUI under it and fills the browser's serialized fields by name
 * through Views.Set. Those fields are the page objects, the holders, the pagination and the
 * prefabs made by Views.Prefab, JournalArticle and JournalSectionButton. The Close button is wired
 * to the ApplicationUI on the panels transform, so that component must already be there when
 * Journal runs.
 */
using Mibeza.UI;
using Mibeza.Utility;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The journal panel of ApplicationUI and its browser.
    /// </summary>
    public static partial class ApplicationUIPrefab
    {
        /// <summary>
        /// The journal: its title, the browser (a button a section with its unread count, the
        /// section's articles one a page with the pagination's arrows; a message when there is no
        /// article yet) and Close.
        /// </summary>
        static DialogUI Journal(Transform panels, out JournalBrowserUI browser)
        {
            var popup = Panel<DialogUI>(panels, "Journal");
            // Views.Texts finds the popup's Title and Description children by name; the
            // description term is empty and no button terms are passed, so no button is
            // relabelled.
            Views.Texts(popup.transform, "journal/header", "");
            browser = Views.Add<JournalBrowserUI>(popup.transform, "Browser");
            var articles = Views.Object("Articles", browser.transform).transform;
            Views.Set(browser, "articlesPage", articles.gameObject);
            var empty = Views.Text(browser.transform, "NoArticles", Localisation.GetText("journal/noArticles"));
            Views.Set(browser, "noArticlesMessagePage", empty.gameObject);
            // Sections and Contents sit under Articles, so deactivating articlesPage for the empty
            // message hides them as well.
            Views.Set(browser, "sectionButtonsHolder", Views.Object("Sections", articles).transform);
            var contents = Views.Object("Contents", articles).transform;
            Views.Set(browser, "contentContainerHolder", contents);
            Views.Set(browser, "pagination", ContentSelectionPrefabs.Pagination(articles, contents));
            Views.Set(browser, "contentContainerPrefab", Views.Prefab("Section").transform);
            var card = Views.Prefab("Card");
            card.AddComponent<CanvasGroup>();
            Views.Set(browser, "feedBrowserParentCardPrefab", card.transform);
            Views.Set(browser, "feedBrowserItemPrefab", JournalArticle());
            Views.Set(browser, "sectionButtonPrefab", JournalSectionButton());
            // The listener's target is the ApplicationUI found on panels, so it must be added
            // before this panel is built.
            UnityEventTools.AddPersistentListener(Views.Button(popup.transform, "Close", Localisation.GetText("CLOSE")).onClick, panels.GetComponent<ApplicationUI>().CloseCurrentlyOpenPanel);
            return popup;
        }

        static GameObject JournalArticle()
        {
            var article = Views.Prefab("Article");
            var ui = article.AddComponent<JournalArticleUI>();
            Views.Set(ui, "header", Views.Text(article.transform, "Header"));
            Views.Set(ui, "text", Views.Text(article.transform, "Text"));
            // Created inactive, so an article shows no unread mark until it is switched on.
            Views.Set(ui, "unreadIndicator", Views.Object("Unread", article.transform, false));
            return article;
        }

        /// <summary>
        /// A section's button: its header and, while it has unread articles, their count.
        /// </summary>
        static GameObject JournalSectionButton()
        {
            var button = Views.Prefab("SectionButton");
            // Built by hand rather than with Views.Button, which needs a parent; here the button
            // is the prefab root itself.
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            button.AddComponent<BSButton>();
            button.AddComponent<Animator>();
            var ui = button.AddComponent<JournalSectionItemUI>();
            Views.Set(ui, "header", Views.Text(button.transform, "Text"));
            // The holder starts inactive, and the count and the "unread" label are its children,
            // so one switch shows or hides both.
            var unread = Views.Object("Unread", button.transform, false);
            Views.Set(ui, "unreadHolder", unread);
            Views.Set(ui, "unreadCounter", Views.Text(unread.transform, "Count"));
            Views.Text(unread.transform, "Label", Localisation.GetText("journal/unread"));
            return button;
        }
    }
}
