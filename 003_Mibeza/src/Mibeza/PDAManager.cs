using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Utility;
using TMPro;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Keeps the running unit's journal: sections (by category) of articles unlocked by journal
    /// triggers, saved with the current session so a resumed unit gets its journal back. On
    /// desktop it is also the journal device (the application UI's journal panel); in VR the
    /// PDAVR device is used instead.
    /// </summary>
    public class PDAManager : PDADevice
    {
        public static List<JournalSection> journalSections = new List<JournalSection>();

        /// <summary>
        /// Raised whenever the journal browser is opened.
        /// </summary>
        public static event Action OnJournalOpen;

        /// <summary>
        /// The PDA in VR (even while it is not attached to a hand), otherwise this manager.
        /// </summary>
        public static IPDA currentPdaDevice
        {
            get
            {
                if (AppSettings.Features.VR)
                {
                    var vrDevice = FindObjectOfType<PDAVR>(true);
                    if (vrDevice)
                        return vrDevice;
                }

                var manager = FindObjectOfType<PDAManager>(true);
                return manager ? manager : null;
            }
        }

        /// <summary>
        /// Adds the trigger's article to the section named by its category (the section is made
        /// when missing). An article already in the journal is not added twice. removeFocus adds
        /// it as read; notify tells the device a new article arrived.
        /// </summary>
        public static void AddJournalArticle(JournalBank.JournalTrigger trigger)
        {
            if (trigger == null)
            {
                Debug.LogWarning("No journal article to add");
                return;
            }

            string articleID = ResolveID(trigger.localisationID != null ? trigger.localisationID.key : trigger.ID);
            if (journalSections.Any(section => section.articles.Any(article => article.id == articleID)))
                return;

            string sectionID = ResolveID(trigger.categoryID ?? "");
            var journalSection = journalSections.FirstOrDefault(section => section.sectionLocalisatonId == sectionID);
            if (journalSection == null)
            {
                journalSection = new JournalSection(sectionID);
                journalSections.Add(journalSection);
            }

            journalSection.articles.Add(new JournalArticle(articleID) { read = trigger.removeFocus });

            var device = currentPdaDevice;
            if (device != null)
            {
                if (trigger.notify)
                    device.NewJournalArticleNotification();
                device.UpdateTotalUnread();
            }

            SaveJournalForUnit();
        }

        /// <summary>
        /// Fills session state placeholders in an ID; without a session the ID is used as it is.
        /// </summary>
        private static string ResolveID(string raw)
        {
            var scenarioManager = Singleton<ScenarioManager>.Instance;
            return scenarioManager && scenarioManager.currentSession != null ? IDResolver.ResolveLocalisationID(raw) : raw;
        }

        /// <summary>
        /// Stores the journal in the current session and saves the session locally.
        /// </summary>
        public static void SaveJournalForUnit()
        {
            var scenarioManager = Singleton<ScenarioManager>.Instance;
            if (scenarioManager == null || scenarioManager.currentSession == null)
                return;

            scenarioManager.currentSession.receivedJournalSections = new List<JournalSection>(journalSections);
            scenarioManager.SaveCurrentSessionToLocalStorage();
        }

        /// <summary>
        /// Called when a unit starts: takes the journal saved in its session (empty for a new
        /// session) and makes the journal available if the unit uses one.
        /// </summary>
        public static void PreparePdaOnUnitLoad()
        {
            var scenarioManager = Singleton<ScenarioManager>.Instance;
            var session = scenarioManager ? scenarioManager.currentSession : null;
            journalSections = session?.receivedJournalSections != null
                ? new List<JournalSection>(session.receivedJournalSections)
                : new List<JournalSection>();

            var device = currentPdaDevice;
            if (device != null)
            {
                var scenario = scenarioManager ? scenarioManager.CurrentScenario : null;
                device.JournalAvailable = scenario != null && scenario.journalAvailable;
                device.HideReminder();
                device.UpdateTotalUnread();
            }
        }

        /// <summary>
        /// Empties the journal when the session is left (the session keeps its saved copy).
        /// </summary>
        public static void ClearJournal()
        {
            journalSections = new List<JournalSection>();

            var device = currentPdaDevice;
            if (device != null)
            {
                device.JournalAvailable = false;
                device.UpdateTotalUnread();
            }
        }

        public static bool IsJournalAvailable()
        {
            var device = currentPdaDevice;
            return device != null && device.JournalAvailable;
        }

        /// <summary>
        /// Opens the journal on the current device when the unit has one.
        /// </summary>
        public void OpenJournalBrowser()
        {
            var device = currentPdaDevice;
            if (device != null && device.JournalAvailable)
                device.OpenPdaDevice();
        }

        /// <summary>
        /// Lets the journal's open state be announced by the device that opened it.
        /// </summary>
        internal static void JournalOpened()
        {
            OnJournalOpen?.Invoke();
        }

        internal static int TotalUnread()
        {
            return journalSections.Sum(section => section.GetUnreadFeedCount());
        }

        #region Desktop device

        public override void OpenPdaDevice()
        {
            var applicationUI = FindObjectOfType<ApplicationUI>();
            // Populating an open browser again would add its sections twice.
            if (!applicationUI || ApplicationUI.journalOpen)
                return;

            // The browser opens on the first section, at its oldest unread article.
            if (applicationUI.journalBrowserUI.Populate())
                applicationUI.journalBrowserUI.SetCurrentSection(0);
            applicationUI.OpenPanel(ApplicationUI.PanelType.Journal);
            HideReminder();
            JournalOpened();
        }

        public override void ClosePdaDevice()
        {
            var applicationUI = FindObjectOfType<ApplicationUI>();
            if (applicationUI && ApplicationUI.journalOpen)
                applicationUI.CloseJournalPanel();
        }

        public override bool IsOpen()
        {
            return ApplicationUI.journalOpen;
        }

        #endregion
    }

    /// <summary>
    /// What the desktop and VR journal devices share: the unread counter, the reminder and the
    /// notification sound.
    /// </summary>
    public abstract class PDADevice : MonoBehaviour, IPDA
    {
        [SerializeField] private GameObject unreadIndicator;
        [SerializeField] private TextMeshProUGUI unreadCounter;
        [SerializeField] private GameObject reminder;
        [SerializeField] private AudioSource notificationSound;

        public bool JournalAvailable { get; set; }

        public abstract void OpenPdaDevice();

        public abstract void ClosePdaDevice();

        public abstract bool IsOpen();

        public void NewJournalArticleNotification()
        {
            if (notificationSound)
                notificationSound.Play();
        }

        public void UpdateTotalUnread()
        {
            int totalUnread = PDAManager.TotalUnread();
            if (unreadIndicator)
                unreadIndicator.SetActive(totalUnread > 0);
            if (unreadCounter)
                unreadCounter.text = totalUnread.ToString();
        }

        public void ShowReminder()
        {
            if (reminder)
                reminder.SetActive(true);
        }

        public void HideReminder()
        {
            if (reminder)
                reminder.SetActive(false);
        }
    }
}
