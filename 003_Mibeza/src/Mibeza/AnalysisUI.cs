/*
 * Runs a modal analysis checklist dialog whose items are filled from an array of score criteria.
 * Populate must be called first: it finds the checklist, names each item, fills its label and
 * builds a parallel tips array indexed by child position. RunCR then shows the dialog, opens the
 * tip for the first interactable item, waits for the user, clears the tip and hides. ChangeTip
 * drives each item's Animator and BSButton state from the chosen index, and every step toggles the
 * shared static UIInput.lockUIPresses.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.UI;
using Mibeza.Utility;

namespace Mibeza {
    public class AnalysisUI : DialogUI
    {        
        public TextMeshProUGUI tipText;
        private int currentTip = -1;
        private ChecklistUI checklist;
        /// <summary>
        /// One tip per score criterion, indexed the same as the checklist children; set in Populate
        /// and read by ChangeTip.
        /// </summary>
        private string[] tips;

        public override IEnumerator RunCR()
        {
            // Presses stay locked while the dialog and checklist animate in, and are released only
            // once the user can choose.
            UIInput.lockUIPresses = true;
            Show();

            // Opens the tip of the first item whose Button is interactable; if none is, no tip is
            // shown before the wait.
            for (int i = 0; i < checklist.transform.childCount; i++)
            {
                if (checklist.transform.GetChild(i).gameObject.GetComponent<Button>().interactable)
                {
                    ChangeTip(i);
                    break;
                }
            }
            
            yield return new WaitForSeconds(0.3f);
            yield return checklist.ShowCR();
            UIInput.lockUIPresses = false;
            yield return WaitForUserSelectionCR();
            UIInput.lockUIPresses = true;
            // Index -1 deselects every item and empties the tip text before the dialog hides.
            ChangeTip(-1);
            yield return new WaitForSeconds(0.3f);
            yield return HideCR();
            UIInput.lockUIPresses = false;
        }

        public void Populate(string interventionID, in ScoreCriteria[] scoreCriteria)
        {
            // The checklist reference is only assigned here, so RunCR and ChangeTip need Populate
            // to have run first.
            checklist = Scenegraph.FindInChildren(transform, "Criteria").gameObject.GetComponent<ChecklistUI>();                   
            tips = new string[scoreCriteria.Length];

            //For each item in the checklist
            for (int i = 0; i < checklist.transform.childCount; i++)
            {
                var item = checklist.transform.GetChild(i).gameObject;
                if (i < scoreCriteria.Length)
                {
                    string localisationID = interventionID + "/" + scoreCriteria[i].id;
                    // The "_Unavailable" suffix is the marker ChangeTip checks with EndsWith to
                    // pick the Disabled trigger over Deselect.
                    item.name = scoreCriteria[i].id + (scoreCriteria[i].Completed? "": "_Unavailable");
                    checklist.PopulateItem(item, Localisation.GetText(localisationID), scoreCriteria[i].Passed);
                    // Criteria that were never completed show neither tick nor cross, whatever
                    // their Passed value.
                    if (!scoreCriteria[i].Completed)
                    {
                        item.GetComponent<Animator>().SetTrigger("Disabled");
                        Scenegraph.FindInChildren(item.transform, "Tick").gameObject.SetActive(false);
                        Scenegraph.FindInChildren(item.transform, "Cross").gameObject.SetActive(false);
                    }
                    
                    // The tip key extends the item key, e.g. interventionID "A" and criterion id
                    // "B" give "A/B" for the label and "A/B/pass", "A/B/fail" or "A/B/unavailable"
                    // for the tip.
                    if (scoreCriteria[i].Completed)
                        tips[i] = scoreCriteria[i].Passed ? Localisation.GetText(localisationID + "/pass") : Localisation.GetText(localisationID + "/fail");
                    else
                        tips[i] = Localisation.GetText(localisationID + "/unavailable");
                }
                else
                {
                    // Checklist children beyond the number of criteria are hidden, so tips never
                    // needs an index past its length.
                    item.SetActive(false);
                }
            }
        }

        public void ChangeTip(int index)
        {
            UIInput.lockUIPresses = true;
            for (int i = 0; i < checklist.transform.childCount; i++)
            {
                GameObject item = checklist.transform.GetChild(i).gameObject;
                // Non-interactable items always end up Disabled with their BSButton off, even when
                // their index is the one chosen.
                if (item.GetComponent<Button>().interactable == true)
                {
                    if (i == index)
                    {
                        item.GetComponent<Animator>().SetTrigger("Select");
                        // The selected item's BSButton is turned off, so the open tip can't be
                        // picked again until another is chosen.
                        item.GetComponent<BSButton>().enabled = false;
                    }
                    else
                    {
                        if (item.name.EndsWith("Unavailable"))
                        {
                            item.GetComponent<Animator>().SetTrigger("Disabled");
                        }
                        else
                        {
                            item.GetComponent<Animator>().SetTrigger("Deselect");
                        }                        
                        item.GetComponent<BSButton>().enabled = true;
                    }
                }
                else
                {                    
                    item.GetComponent<Animator>().SetTrigger("Disabled");
                    item.GetComponent<BSButton>().enabled = false;
                }
            }
            currentTip = index;
            // A negative index clears the text, so -1 is the "no tip" value; any index from 0 up
            // must be below tips.Length.
            if (tipText) tipText.text = index >= 0 ? tips[index] : "";

            // Invoke calls ReleaseLockUI by name, so renaming that method stops the lock from
            // being released after 0.3 seconds.
            Invoke("ReleaseLockUI", 0.3f);
        }

        public void ReleaseLockUI()
        {
            UIInput.lockUIPresses = false;
        }
    }
}
