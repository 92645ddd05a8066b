/*
 * Fills a kiosk launch popup. Populate looks up the session unit, writes a title and description
 * personalised from the user profile, and hands the unit to the module card, whose click calls the
 * listener stored by OnSelection. OnSelection and OnCancel each store one listener and replace any
 * earlier one.
 */
using System;
using Mibeza.Content;
using Mibeza.UI;
using Mibeza.Utility;
using I2.Loc;
using UnityEngine;

namespace Mibeza
{
    public class KioskUI : PopupUI, IReturnsSelection<UnitInfo>
    {
        public LargeUnitItem moduleCard;
        private Action<UnitInfo> onSelectionMade;
        private Action onCancelSelection;

        public void OnSelection(Action<UnitInfo> listener)
        {
            onSelectionMade = listener;
        }

        public void OnCancel(Action listener)
        {
            onCancelSelection = listener;
        }

        public void Populate(string sessionUnitID)
        {
            UnitInfo sessionUnit = ScenarioManager.Instance.GetUnitInfoByID(sessionUnitID);

            // An unknown ID leaves the card unpopulated and writes a fixed, unlocalised error
            // string into the description.
            if (sessionUnit == null)
            {
                Debug.LogError($"Tried to launch content {sessionUnitID} that is not on this device");
                TextUtils.SetText(gameObject, "Description", "Kiosk mode error!");
                return;
            }


            string userName = UserProfileManager.Instance.userProfile.displayName;
            // An empty display name selects the header key without a name; {userName} is replaced
            // in either case.
            string descriptionLocalisationID = string.IsNullOrEmpty(userName)
                ? "dialog/kiosk/header"
                : "dialog/kiosk/headerWithName";
            
            string header = Localisation.GetText(descriptionLocalisationID);
            header = header.Replace("{userName}", userName);
            TextUtils.SetText(gameObject, "Title", header);
            
            string description = string.IsNullOrEmpty(UserProfileManager.Instance.userProfile.userSessionConfig.classLearnerId)
                ? Localisation.GetText("dialog/joinClass/text") //fallback for older version (mostly manual devices) which aren't logged in (lack of class ID)
                : Localisation.GetText("dialog/kiosk/text");
            var profile = UserProfileManager.Instance.userProfile;
            // Placeholders are replaced by plain string substitution, so text that lacks them is
            // left unchanged.
            description = description.Replace("{userName}", profile.displayName);
            description = description.Replace("{className}", profile.userSessionConfig.className);
                
            TextUtils.SetText(gameObject, "Description", description);
            
            moduleCard.Populate( 
                sessionUnit, 
                () => onSelectionMade?.Invoke(sessionUnit)
            );
        }
    }
}
