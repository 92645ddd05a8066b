/*
 * Turns journal ids into text and shows journal sections and articles on the PDA. IDResolver
 * expands Mustache templates with session state and maps ids to localisation keys. A
 * JournalArticle gets its header and body from session state for generated ids, then from
 * localisation, then falls back to the key itself, and marking it read saves the journal.
 * JournalBrowserUI builds one button and one content container for each section in
 * PDAManager.journalSections with a non-empty header, in the same order, so a sibling index picks
 * both and GetJournalSection maps it back to the data. Populate subscribes to page turns and Clear
 * removes that subscription.
 */
using UnityEngine;
using System;
using System.Linq;
using TMPro;
using Mibeza.UI;
using Mibeza.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Mibeza
{
    internal static class IDResolver
    {
        public static string ResolveLocalisationID(string raw, string defaultPath = null)
        {
            // Templates are expanded before the slash test, so a template that expands to a
            // leading '/' also counts as a direct key. Example: "/common/ok" gives "common/ok",
            // and "intro" with defaultPath "journal/" gives "journal/intro".
            var resolved = Mustache.Replace(
                raw,
                Singleton<ScenarioManager>.Instance.currentSession.GetStates()
            );

            // If the article is specified directly with a leading '/' just return that key with leading '/' stripped.
            // Useful for mixing in boilerplate strings from elsewhere in the localisation.
            if (resolved.StartsWith("/"))
            {
                return resolved.Substring(1);
            }

            // Otherwise, if a default path doesn't exist, just return the resolved id
            if (string.IsNullOrEmpty(defaultPath))
            {
                // A null or empty default path leaves the expanded id unchanged.
                return resolved;
            }
            
            // And if it does, then it's a shorthand path so prepend the default base path
            return defaultPath + resolved;
        }    
    }

    #region Runtime

    /// <summary>
    /// Journal consists is made up of sections which are in turn made up of articles.
    /// </summary>
    [Serializable]
    public class JournalArticle
    {
        public string id;
        public bool read;

        /// <summary>
        /// Matched with Contains, so an id holding this text anywhere reads its header and text
        /// from session state before localisation.
        /// </summary>
        public const string GENERATED_JOURNAL_ID = "generatedJournal";

        public JournalArticle(string localisationID)
        {
            id = localisationID;
            read = false;
        }

        public string GetHeader()
        {
            var header = "";

            if (id.Contains(GENERATED_JOURNAL_ID))
            {
                // The session state key is the id plus "/header". An empty result falls through to
                // localisation.
                header = Singleton<ScenarioManager>.Instance.currentSession.GetState($"{id}/header");
            }

            if (string.IsNullOrEmpty(header))
            {
                header = Localisation.GetText($"{id}/header", false);
            }

            if (string.IsNullOrEmpty(header))
            {
                // When neither source has a value, the key itself is shown, for example
                // "intro/header", and no template expansion is done.
                return $"{id}/header";
            }

            // Expanded on every call, so the header reflects the session state at display time.
            header = Mustache.Replace(
                header,
                Singleton<ScenarioManager>.Instance.currentSession.GetStates()
            );

            return header;
        }

        public string GetText()
        {
            var text = "";

            // Same lookup order as GetHeader, with "/text" as the key suffix.
            if (id.Contains(GENERATED_JOURNAL_ID))
            {
                text = Singleton<ScenarioManager>.Instance.currentSession.GetState($"{id}/text");
            }

            if (string.IsNullOrEmpty(text))
            {
                text = Localisation.GetText($"{id}/text", false);
            }

            if (string.IsNullOrEmpty(text))
            {
                return $"{id}/text";
            }

            text = Mustache.Replace(
                text,
                Singleton<ScenarioManager>.Instance.currentSession.GetStates()
            );

            return text;
        }

        public void UpdateReadStatus()
        {
            read = true;
            // Saves on every call, even if the article was already read.
            PDAManager.SaveJournalForUnit();
        }
    }

    #endregion

    #region UI

    public class JournalArticleUI : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI header = default;
        [SerializeField] TextMeshProUGUI text = default;
        [SerializeField] GameObject unreadIndicator = default;

        public void Populate(string headerText, string bodyText)
        {
            header.text = headerText;
            text.text = bodyText;
        }


        public void UpdateUnreadIndicator(JournalArticle journalArticle)
        {
        }
    }

    public class JournalBrowserUI : MonoBehaviour
    {
        [SerializeField] Transform contentContainerHolder = default;
        [SerializeField] Transform sectionButtonsHolder = default;
        /// <summary>
        /// One card per page. Each card holds up to maxFeedItemsPerCard articles.
        /// </summary>
        [SerializeField] Transform feedBrowserParentCardPrefab = default;
        /// <summary>
        /// One container per shown section, holding that section's cards.
        /// </summary>
        [SerializeField] Transform contentContainerPrefab = default;
        [SerializeField] GameObject feedBrowserItemPrefab = default;
        [SerializeField] GameObject sectionButtonPrefab = default;
        [SerializeField] Pagination pagination = default;
        [SerializeField] ScrollPanelUI sectionsScroll = default;
        [SerializeField] GameObject articlesPage = default;
        [SerializeField] GameObject noArticlesMessagePage = default;

        /// <summary>
        /// The container of the shown section. PopulateSectionItems also overwrites it, so after
        /// Populate it points at the last section's container until a section is chosen.
        /// </summary>
        Transform currentMainHolder;
        /// <summary>
        /// Index among shown sections only, which matches the sibling index of both the buttons and
        /// the containers.
        /// </summary>
        int currentSectionIndex = 0;
        int currentFeedItemIndex = 0;
        List<GameObject> sections = new List<GameObject>();

        /// <summary>
        /// With 1, each card holds one article, so a page index is also an article index.
        /// UpdateTurnedPage and the GetChild lookup rely on this.
        /// </summary>
        int maxFeedItemsPerCard = 1;

        public bool Populate()
        {
            // With no sections, only the message page is shown and false is returned before any
            // subscription is made.
            var noArticles = PDAManager.journalSections.Count == 0;
            noArticlesMessagePage.SetActive(noArticles);
            articlesPage.SetActive(!noArticles);
            if (noArticles)
            {
                // No journal articles
                return false;
            }

            // Clear removes one subscription, so each Populate needs a matching Clear.
            pagination.onPageAppear += UpdateTurnedPage;
            // Leaves every content container inactive. SetCurrentSection or OnClick activates one.
            PopulateSections();
            if (AppSettings.Features.VR)
            {
                //Need to add CurvedUI components since they are spawned at runtime
                gameObject.GetComponent<CurvedUI.CurvedUISettings>().AddEffectToChildren();
            }
            return true;
        }

        /// <summary>
        /// Used to refresh sections when a new article is unlocked
        /// </summary>
        public void RefreshSections()
        {
            // Only re-highlights and re-initialises the scroll list. It does not rebuild buttons
            // or articles.
            HighlightSection(currentSectionIndex);
            sectionsScroll.Init();
            sectionsScroll.GoToItem(currentSectionIndex);
        }

        /// <summary>
        /// Animator parameter hashes are computed once and shared by all instances.
        /// </summary>
        private static readonly int CurrentButtonAnimatorParameterID = Animator.StringToHash("Current");
        private static readonly int SelectedButtonAnimatorParameterID = Animator.StringToHash("Selected");
        private static readonly int NormalButtonAnimatorParameterID = Animator.StringToHash("Normal");

        public void UpdateTurnedPage()
        {
            if (PDAManager.journalSections.Count == 0)
            {
                return;
            }
            try
            {

                // The page index is used directly as the article index.
                currentFeedItemIndex = pagination.CurrentPage;
                var journalSection = GetJournalSection(currentSectionIndex);
                // Marks the article read and saves the journal.
                journalSection.articles[currentFeedItemIndex].UpdateReadStatus();

                currentMainHolder.GetChild(currentFeedItemIndex)?.GetComponentInChildren<JournalArticleUI>()
                .UpdateUnreadIndicator(journalSection.articles[currentFeedItemIndex]);
                // Refreshes the counter on this section's button, which also saves the journal
                // again.
                sections[currentSectionIndex].GetComponent<JournalSectionItemUI>().UpdateUnreadCounter(journalSection);
                PDAManager.currentPdaDevice.UpdateTotalUnread();
            }
            catch (Exception e)
            {
                // Any exception, such as an index out of range, is logged with the current unit,
                // graph and step instead of being rethrown.
                Debug.LogError($"{e}, " +
                    $"Current unit: {Singleton<ScenarioManager>.Instance.CurrentScenario.ID}, " +
                    $"current graph: {Singleton<StepSequencer>.Instance.currentGraph.name}, " +
                    $"current step: {Singleton<StepSequencer>.Instance.CurrentStep.name}");
            }
        }

        /// <summary>
        /// Sections with an empty header get no button and no container. Example: with headers A,
        /// empty and B, buttons A and B are made with speech keys "1" and "2", and containers 0 and
        /// 1.
        /// </summary>
        private void PopulateSections()
        {
            sections = new List<GameObject>();
            var sectionNumber = 0;
            foreach (var journalSection in PDAManager.journalSections)
            {
                string sectionHeaderText = journalSection.GetHeaderText();
                if (string.IsNullOrEmpty(sectionHeaderText))
                {
                    continue;
                }

                sectionNumber++;
                // Created before the section's container so that both sit at the same sibling
                // index.
                var sectionButton = Instantiate(sectionButtonPrefab, sectionButtonsHolder);
                sections.Add(sectionButton);

                var journalSectionItemUI = sectionButton.GetComponent<JournalSectionItemUI>();
                journalSectionItemUI.Populate(sectionHeaderText);
                journalSectionItemUI.UpdateUnreadCounter(journalSection);
                // The lambda captures this iteration's button, so each button reports itself.
                sectionButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    OnClick(sectionButton);
                });

                // Fake numbers the sections and make sure they're assessed in one go by voice control
                var bsButton = sectionButton.GetComponent<BSButton>();
                bsButton.UpdateSpeechKey(sectionNumber.ToString());

                PopulateSectionItems(journalSection);
            }
        }

        /// <summary>
        /// The clicked button's sibling index becomes the new section index.
        /// </summary>
        private void OnClick(GameObject sectionButton)
        {
            try
            {
                // The button's sibling index is used as the container index and mapped to the
                // matching shown journal section.
                var siblingIndex = sectionButton.transform.GetSiblingIndex();

                //Update the prev sections last read page
                UpdateTurnedPage();
                if (currentSectionIndex == siblingIndex)
                {
                    return;
                }

                // Hides the old container, then points Pagination at the new one. Setup runs
                // before GotoItem, which opens the oldest unread article.
                currentMainHolder.gameObject.SetActive(false);
                pagination.PageHolder = currentMainHolder = contentContainerHolder.GetChild(siblingIndex);
                currentSectionIndex = siblingIndex;
                currentMainHolder.gameObject.SetActive(true);
                pagination.Setup();
                var section = GetJournalSection(siblingIndex);
                pagination.GotoItem(section.GetOldestUnreadFeedIndex());
                HighlightSection(currentSectionIndex);
                sectionButton.GetComponent<JournalSectionItemUI>().UpdateUnreadCounter(section);

                // Sent only when a reporting handler exists, with the section id and a serialized
                // ReadEvent whose source is journal.
                ReportingManager.Handler?.PostEvent(ReportingEvents.Verbs.Read, section.sectionLocalisatonId, JsonConvert.SerializeObject(new ReportingEvents.ReadEvent{ source = "journal" }));
            }
            catch (Exception e)
            {
                Debug.LogError($"{e}, " +
                    $"Current unit: {Singleton<ScenarioManager>.Instance.CurrentScenario.ID}, " +
                    $"current graph: {Singleton<StepSequencer>.Instance.currentGraph.name}, " +
                    $"current step: {Singleton<StepSequencer>.Instance.CurrentStep.name}");
            }
        }

        /// <summary>
        /// Applies the same empty-header filter as PopulateSections on every call. Example: with
        /// headers A, empty and B, shown index 1 returns B.
        /// </summary>
        private JournalSection GetJournalSection(int shownIndex)
        {
            return PDAManager.journalSections
                .Where(s => !string.IsNullOrEmpty(s.GetHeaderText()))
                .ElementAt(shownIndex);
        }

        public void SetCurrentSection(int goToSectionIndex)
        {
            // Indices past the last container are clamped to it. Negative indices are not clamped.
            if (goToSectionIndex > contentContainerHolder.childCount - 1)
            {
                goToSectionIndex = contentContainerHolder.childCount - 1;
            }

            currentSectionIndex = goToSectionIndex;
            currentMainHolder = contentContainerHolder.GetChild(goToSectionIndex);
            currentMainHolder.gameObject.SetActive(true);
            pagination.PageHolder = contentContainerHolder.GetChild(goToSectionIndex);
            pagination.Setup();
            pagination.GotoItem(GetJournalSection(goToSectionIndex).GetOldestUnreadFeedIndex());
        }

        /// <summary>
        /// Builds one section's container and its cards under contentContainerHolder.
        /// </summary>
        private void PopulateSectionItems(JournalSection journalSection)
        {
            currentMainHolder = Instantiate(contentContainerPrefab, contentContainerHolder);
            currentMainHolder.gameObject.SetActive(false);

            var cardHolder = Instantiate(feedBrowserParentCardPrefab, currentMainHolder);
            foreach (var item in journalSection.articles)
            {
                // A new card starts when the current one is full. With three articles and one item
                // per card, this gives three cards.
                if (cardHolder.childCount == maxFeedItemsPerCard)
                {
                    cardHolder = Instantiate(feedBrowserParentCardPrefab, currentMainHolder);
                    // Later cards start inactive, and Pagination handles showing them. The first
                    // card keeps the prefab's active state.
                    cardHolder.gameObject.SetActive(false);
                }

                var journalArticleUI = Instantiate(feedBrowserItemPrefab, cardHolder).GetComponent<JournalArticleUI>();
                journalArticleUI.Populate(item.GetHeader(), item.GetText());
                journalArticleUI.UpdateUnreadIndicator(item);
            }
        }

        /// <summary>
        /// Each button gets Current set only for the chosen index, plus a Selected or Normal
        /// trigger.
        /// </summary>
        private void HighlightSection(int sectionIndex)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                var animator = sections[i].GetComponent<Animator>();

                animator.SetBool(CurrentButtonAnimatorParameterID, i == sectionIndex);

                animator.SetTrigger(i == sectionIndex ? SelectedButtonAnimatorParameterID : NormalButtonAnimatorParameterID);
            }
        }

        public void Clear()
        {
            // Skipped when the no-articles page was shown, since Populate subscribed nothing then.
            // Before destroying, the shown page is marked read.
            if (articlesPage.activeInHierarchy)
            {
                UpdateTurnedPage();
                Scenegraph.DestroyChildren(contentContainerHolder);
                Scenegraph.DestroyChildren(sectionButtonsHolder);
                pagination.onPageAppear -= UpdateTurnedPage;
            }
        }
    }

    #endregion
}
