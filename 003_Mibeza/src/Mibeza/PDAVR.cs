using Mibeza.VR;
using TMPro;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// The journal device held in VR: AttachPDAToUser parents it to a hand, which grips it while
    /// the journal screen is open.
    /// </summary>
    public class PDAVR : MonoBehaviour, IPDA
    {
        [HideInInspector] public VRHandSimple vrHand;

        [SerializeField] private GameObject journalScreen;
        [SerializeField] private GameObject unreadIndicator;
        [SerializeField] private TextMeshProUGUI unreadCounter;
        [SerializeField] private GameObject reminder;
        [SerializeField] private AudioSource notificationSound;

        public bool JournalAvailable { get; set; }

        public void OpenPdaDevice()
        {
            if (!JournalAvailable || IsOpen())
                return;

            if (journalScreen)
                journalScreen.SetActive(true);
            if (vrHand)
                vrHand.ChangeHoldingState(true);
            HideReminder();
            PDAManager.JournalOpened();
        }

        public void ClosePdaDevice()
        {
            if (journalScreen)
                journalScreen.SetActive(false);
            if (vrHand)
                vrHand.ChangeHoldingState(false);
        }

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

        public bool IsOpen()
        {
            return journalScreen && journalScreen.activeInHierarchy;
        }
    }
}
