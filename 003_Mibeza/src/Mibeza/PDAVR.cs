using Mibeza.VR;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// The journal device held in VR: AttachPDAToUser parents it to a hand, which grips it while
    /// the journal screen is open.
    /// </summary>
    public class PDAVR : PDADevice
    {
        [HideInInspector] public VRHandSimple vrHand;

        [SerializeField] private GameObject journalScreen;

        public override void OpenPdaDevice()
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

        public override void ClosePdaDevice()
        {
            if (journalScreen)
                journalScreen.SetActive(false);
            if (vrHand)
                vrHand.ChangeHoldingState(false);
        }

        public override bool IsOpen()
        {
            return journalScreen && journalScreen.activeInHierarchy;
        }
    }
}
