/*
 * Holds a journal section's id and its ordered articles. The header comes from localisation,
 * falling back to session state under the id plus "_section". The section can count unread
 * articles and find the first and last unread index. JournalSectionItemUI shows a section button's
 * header and unread count, and saves the journal on every count refresh.
 */
using System;
using System.Collections.Generic;
using Mibeza.UI;
using Mibeza.Utility;
using TMPro;
using UnityEngine;

namespace Mibeza
{
    [Serializable]
    public class JournalSection
    {
        public string sectionLocalisatonId;
        public List<JournalArticle> articles = new List<JournalArticle>();

        public const string GENERATED_SECTION_ID = "generatedSection";
        
        public JournalSection(string sectionLocalisationId)
        {
            sectionLocalisatonId = sectionLocalisationId;
        }

        public string GetHeaderText()
        {
            var header = Localisation.GetText(sectionLocalisatonId, true);

            if (String.IsNullOrEmpty(header))
            {
                // Fallback key example: id "s1" reads state "s1_section".
                header = Singleton<ScenarioManager>.Instance.currentSession.GetState($"{sectionLocalisatonId}_section");
            }

            return header;
        }

        public int GetUnreadFeedCount()
        {
            var count = 0;
            foreach (var item in articles)
            {
                if (!item.read)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Searches from the end. It returns 0 when there are no articles or all are read, which
        /// looks the same as the first article being unread.
        /// </summary>
        public int GetLatestUnreadFeedIndex()
        {
            for (int i = articles.Count - 1; i >= 0; i--)
            {
                if (!articles[i].read)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Searches from the start and also returns 0 when nothing is unread. The browser uses it
        /// to pick the page shown when a section opens.
        /// </summary>
        public int GetOldestUnreadFeedIndex()
        {
            for (int i = 0; i <= articles.Count - 1; i++)
            {
                if (!articles[i].read)
                {
                    return i;
                }
            }

            return 0;
        }
    }

    public class JournalSectionItemUI : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI header = default;
        [SerializeField] GameObject unreadHolder = default;
        [SerializeField] TextMeshProUGUI unreadCounter = default;

        public void Populate(string headerText)
        {
            header.text = headerText;
        }

        /// <summary>
        /// Runs every time a new page is seen - updates the unread count on section buttons
        /// </summary>
        /// <param name="journalSection"></param>
        public void UpdateUnreadCounter(JournalSection journalSection)
        {
            int totalUnread = journalSection.GetUnreadFeedCount();
            // At zero the holder is hidden and the counter text keeps its last value.
            if (totalUnread > 0)
            {
                unreadHolder.SetActive(true);
                unreadCounter.text = totalUnread.ToString();
            }
            else
            {
                unreadHolder.SetActive(false);
            }

            // Saves on every refresh, including each page turn.
            PDAManager.SaveJournalForUnit();
        }
    }
}
