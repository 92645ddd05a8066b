/*
 * Lets the user choose one customisation for the current content and stores its id in
 * ContentTracker.selectedCustomisationID. The timeline resets its flags and wires the refresh
 * button and the dialog's selection callback. It then fetches the list behind a loading dialog,
 * builds the selection dialog from CustomisationsStorage.customisationsDigestList, and waits until
 * the selection callback sets customisationSelected. The stored id is looked up by the index from
 * selectionUI.GetSelected, so the digest list and the populated rows must stay in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Mibeza.Activities;
using JetBrains.Annotations;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;
using Vector3 = UnityEngine.Vector3;
using UnityEngine.UI;
using Random = System.Random;
using Mibeza.Utility;
using Mibeza.UI;
using TMPro;
using Mibeza.Content;

namespace Mibeza
{
    public class CustomisationsSelectionSequence : Sequence
    {
        [SerializeField] DialogUI loadingUI;
        [SerializeField] DialogUI selectionDialogUI;
        [SerializeField] CustomisationsSelectionUI selectionUI;

        // Internal
        bool success;
        bool customisationSelected;

        #region TIMELINE
        protected override IEnumerator TimelineCR()
        {
            Init();
            yield return RefreshCustomisationsCR();
            // Ends only after the hide callback set up in Init has stored an id; refreshing never
            // sets this flag.
            yield return new WaitUntil(() => customisationSelected);
        }
                
        public override bool ShouldSkip()
        {
            // Skipped once a customisation id is chosen for this unit (content selection clears
            // it), so a later pass through the unit's flow does not ask again.
            return !string.IsNullOrEmpty(ContentTracker.selectedCustomisationID);
        }
        #endregion

        #region SETUP
        void Init()
        {
            success = false;
            customisationSelected = false;

            // Each click starts its own RefreshCustomisationsCR on this behaviour, which hides the
            // open dialog and fetches again.
            selectionUI.AssignRefreshButtonAction(() => 
            {
                StartCoroutine(RefreshCustomisationsCR());
            });

            selectionDialogUI.onSelection = (id) =>
            {
                // The id argument is not used; the chosen row is read from selectionUI only after
                // the dialog has finished hiding.
                selectionDialogUI.Hide(()=>
                {
                    int selected = selectionUI.GetSelected();
                    // The row index is used directly on the digest list, which works because
                    // SetupUI added one row per digest in list order.
                    ContentTracker.selectedCustomisationID = CustomisationsStorage.customisationsDigestList[selected].id;
                    customisationSelected = true;
                });
            };
        }
        #endregion

        #region FETCHING
        IEnumerator RefreshCustomisationsCR()
        {
            // A dialog left open by an earlier fetch is hidden first, so the loading dialog is not
            // shown on top of it.
            if (selectionDialogUI.Visible)
            {
                yield return selectionDialogUI.HideCR();
            }
            yield return loadingUI.ShowCR();
            var task = CustomisationsStorage.FetchCustomisationsForContent();
            // Waits only for the task to complete, not for it to succeed, then rebuilds the UI
            // from whatever the digest list holds.
            yield return new WaitUntil(() => task.IsCompleted);
            yield return loadingUI.HideCR();
            SetupUI();
        }

        void SetupUI()
        {
            var list = new List<CustomisationElementUI.Options>();
            // One options entry per digest, in list order; a null display name becomes an empty
            // string.
            foreach (var digestCustomisation in CustomisationsStorage.customisationsDigestList)
            {
                list.Add(new CustomisationElementUI.Options
                {
                    titleText = digestCustomisation.Title(),
                    descriptionText = digestCustomisation.Description(),
                    chipLabelText = "",
                    createdBy = digestCustomisation.createdBy.displayName ?? ""
                });
            }

            selectionUI.Populate(list, Localisation.GetText("dialog/customisationSelection/button1", true), selectionDialogUI);
            selectionDialogUI.Populate(Localisation.GetText("dialog/customisationSelection/title", true), "", "", null, null);
            selectionDialogUI.Show();
        }
        #endregion
        public override bool AllowUserSkip()
        {
            //returning false because that would skip the whole training module if user adds anything less than 2 custom scenarios and this sequence gets skipped.
            return false;
        }
    }
}
