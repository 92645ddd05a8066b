/*
 * Shows a generic dialog whose content is filled in by the handler on the static OnInitialise. It
 * then runs the dialog and, for a node popup with buttons, exits the owning node with the chosen
 * button.
 */
using System;
using System.Collections.Generic;
using Mibeza.UI;
using UnityEngine;

namespace Mibeza
{
    public class GenericPopupSequence : Sequence
    {
        public DialogUI dialogUI;
        [HideInInspector] public List<string> buttonIDs = new List<string>();
        [HideInInspector] public List<string> buttonPressedIDs = new List<string>();
        [HideInInspector] public bool isNode = true;
        [HideInInspector] public string localisationID;
        [HideInInspector] public bool textComponentSpecificTranslation;
        [HideInInspector] public List<string> specificTranslationsID;
        [HideInInspector] public bool deviceSpecificText;
        [HideInInspector] public Sprite[] images;
        [HideInInspector] public float timeoutDuration;
        [HideInInspector] public bool useTimeout = false;
        [HideInInspector] public bool clickToContinue = false;

        public static Action<GenericPopupSequence> OnInitialise;

        protected override System.Collections.IEnumerator TimelineCR()
        {
            // don't read text here as localisation could be changed between initialising popup and populating it 
            yield return null; // give OnInitialise chance to populate our UI
            // With no subscriber, the call is skipped and the dialog is refreshed and run as it
            // stands.
            OnInitialise?.Invoke(this);

            dialogUI.clickToContinue = clickToContinue;

            dialogUI.ForceRefreshUIWindow();
            yield return dialogUI.RunCR();
            if(buttonIDs.Count > 0 && isNode)
            {
                // The exit label embeds the selected index; for example, option 1 gives "buttons
                // 1". A popup with no button IDs or with isNode off exits no node here.
                nodeOwner.OnExit($"buttons {dialogUI.SelectedOption}");
            }
        }

    }
}
