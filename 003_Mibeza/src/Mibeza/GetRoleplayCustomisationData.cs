/*
 * Follows the same fetch-and-deserialise flow behind a loading dialog. Here the ID comes from
 * ContentTracker.selectedCustomisationID, is logged, and the data is deserialised as
 * RoleplayCustomisationFlat. Users cannot skip it.
 */
using Mibeza.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using System;
using Mibeza.Avatars;
using Mibeza.Content;
using UnityEngine.Serialization;

namespace Mibeza
{
    public class GetRoleplayCustomisationData : Sequence
    {
        [SerializeField] DialogUI loadingUI;

        protected override System.Collections.IEnumerator TimelineCR()
        {
            string customisationID = ContentTracker.selectedCustomisationID;
            string locale = LocalizationManager.CurrentLanguageCode;
            BSLogger.Log("SELECTED " + customisationID, BSLogger.LogClassification.Info);
            yield return loadingUI.ShowCR();

            var operationHandle = CustomisationsStorage.FetchCustomisationData<bool>(customisationID, locale);
            // Result is not checked here, so deserialisation is attempted whatever the fetch
            // returned. Any exception is logged, and the loading dialog is still hidden.
            yield return new WaitUntil(() => operationHandle.IsCompleted);

            try
            {
                CustomisationsStorage.DeserializeCustomisationData<RoleplayCustomisationFlat>();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }

            yield return loadingUI.HideCR();
        }

        public override bool AllowUserSkip() => false;
    }
}
