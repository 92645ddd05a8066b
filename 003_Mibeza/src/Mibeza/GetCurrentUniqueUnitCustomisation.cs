/*
 * Fetches customisation data for customisationID in the current language behind a loading dialog,
 * then deserialises it as CustomisationFlat. The language code is read before the dialog appears.
 * Deserialisation errors are logged instead of thrown, so the dialog is still hidden and the
 * sequence ends. Users cannot skip it.
 */
using Mibeza.UI;
using System.Collections;
using UnityEngine;
using I2.Loc;
using System;
using Mibeza.Content;

namespace Mibeza
{
    public class GetCurrentUniqueUnitCustomisation : Sequence
    {
        [SerializeField] DialogUI loadingUI;

        [ReadOnly]
        public string customisationID;

        protected override System.Collections.IEnumerator TimelineCR()
        {
            string locale = LocalizationManager.CurrentLanguageCode;

            yield return loadingUI.ShowCR();

            var operationHandle = CustomisationsStorage.FetchCustomisationData<bool>(customisationID, locale);
            // Waits frame by frame until the fetch completes; Result is read only after that.
            yield return new WaitUntil(() => operationHandle.IsCompleted);
            // A fetch that finishes with false skips deserialisation and hides the loading dialog.
            if (!operationHandle.Result)
            {
                yield return loadingUI.HideCR();
                yield break;
            }

            try
            {
                CustomisationsStorage.DeserializeCustomisationData<CustomisationFlat>();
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
