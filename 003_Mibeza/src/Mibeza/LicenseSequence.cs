/*
 * Gets the device licensed before content runs. TimelineCR either takes an intent (kiosk) launch,
 * which logs in with a store key and quits on failure, or loops through code redemption, demo
 * fallback and server provisioning while restartLicensingSequence is set. RedeemAccessCode_CR
 * shows the code keyboard until a code redeems or the user cancels into demo mode.
 * ProvisionAndGetDeviceSettingsCR posts a provisioning request, turns error statuses into dialogs,
 * resets or restarts, then refreshes device settings when required. All dialogs share statusDialog
 * and read SelectedOption after each run, and Update fades the pin spinner during redemption.
 */
using Mibeza.Avatars;
using Mibeza.UI;
using Mibeza.Utility;
using DG.Tweening;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibeza
{
    public class LicenseSequence : Sequence
    {
        [FormerlySerializedAs("pinCodeUI")] public KeyboardUI codeEntryUI;
        [SerializeField]
        [FormerlySerializedAs("errorDialog")]
        private DialogUI statusDialog;
        [SerializeField] PopupUI waitUI;
        [SerializeField]
        [Header("Pin spinner")]
        private CanvasGroup spinner;
        
        private string lastEnvironment;
        private static bool displayedSessionWarning;
        
        private LicenseManager licenseManager;
        
        private float displayBusyAt = 0;
        
        /// <summary>
        /// Set around RedeemCode_CR. Update compares it with the previous frame's value, so a fade
        /// starts only when it changes.
        /// </summary>
        private bool displayPinSpinner = false;
        private bool displayPinSpinnerLastFrame = false;

        private const string LOW_SESSION_WARNING_TEXT_ID = "errors/lowSessions";
        private const string LICENCE_CONNECTION_ERROR_TEXT_ID = "errors/licenseConnection";
        private const string LICENSE_LOGINSTOREKEY_ERROR_TEXT_ID = "errors/loginStoreKey";
        private const string CONNECTION_ERROR_TEXT_ID = "errors/connection";
        private const string RETRY_TEXT_ID = "RETRY";
        private const string CONTINUE_TEXT_ID = "CONTINUE";
        private const string QUIT_TEXT_ID = "QUIT";

        /// <summary>
        /// Set by ProvisionAndGetDeviceSettingsCR on errors or exhausted sessions. It makes
        /// TimelineCR run another pass that forces code entry, and is cleared at the start of that
        /// pass.
        /// </summary>
        bool restartLicensingSequence = false;

        /// <summary>
        /// Set by WaitToShowLoading; WaitToHideLoading skips its hide request while this is false.
        /// </summary>
        bool loadingShowing = false;
        private bool resetLicensing = true;


        public override bool ShouldSkip()
        {
            // Used to poll input just before the sequence starts; the sequence itself is never
            // skipped.
            CheckUserFactoryReset(); //this might be prone to pressing keys too long

            return false;
        }

        private void CheckUserFactoryReset()
        {
            resetLicensing = false;

            // A left click pressed this frame, or both VR triggers held, counts as a reset
            // request.
            var pressedLeftClick = BSInput.Current.GetDown(ButtonType.MouseLeft);
            
            bool xrDualTrigger = AppSettings.Features.VR &&
                                 BSInput.Current.Get(ButtonType.Trigger, HandType.Right) &&
                                 BSInput.Current.Get(ButtonType.Trigger, HandType.Left);
            
            if (pressedLeftClick || xrDualTrigger)
            {
                //check for "factory reset by user" intention - often needed to switch build stage (i.e dev to staging)
                AppSettings.Reset();
                resetLicensing = true;
            }
        }

        public override bool AllowUserSkip()
        {
            return false;
        }

        private IEnumerator CheckInternetCR()
        {
            // Blocks until internet is available, re-showing the connection dialog each time it
            // closes.
            while (!AppSettings.Features.Internet)
            {
                yield return statusDialog.RunCR(
                    Localisation.GetText($"{LICENCE_CONNECTION_ERROR_TEXT_ID}/header"),
                    Localisation.GetText($"{LICENCE_CONNECTION_ERROR_TEXT_ID}/text"),
                    Localisation.GetText(RETRY_TEXT_ID),
                    ""
                );
            }
        }

        private IEnumerator RedeemAccessCode_CR()
        {
            // Entering access code
            bool codeSequenceCompleted = false;
            bool userCancelled = false;

            // The cancel callback only sets a flag, which the loop checks after
            // WaitForCodeFromUserCR returns.
            codeEntryUI.OnCancel(() => userCancelled = true);

            while (!codeSequenceCompleted)
            {
                yield return codeEntryUI.ShowCR();
                yield return codeEntryUI.WaitForCodeFromUserCR();
                
                if (userCancelled)
                {
                    // Cancelling switches to demo mode, which TimelineCR checks right after this
                    // coroutine ends.
                    AppSettings.OperationMode = OperationModes.Demo;
                    yield return codeEntryUI.HideCR();
                    break;
                }

                displayPinSpinner = true;
                yield return licenseManager.RedeemCode_CR(codeEntryUI.Result);
                displayPinSpinner = false;
                yield return codeEntryUI.HideCR();
                
                // A failed redemption shows its error and returns to the keyboard, because
                // codeSequenceCompleted stays false.
                if (licenseManager.Status != LicenseManager.ErrorCodes.OK)
                {
                    yield return ShowError(licenseManager.Status);
                }
                else
                {
                    codeSequenceCompleted = true;
                }
                
                // Check for missing content
                List<string> missingModules = ScenarioManager.Instance.MissingUnits();
                if (missingModules.Count > 0)
                {
                    string localisationIDPrefix = "errors/missingClassContent";
                    string missingModuleNames = string.Join(",", missingModules);

                    statusDialog.Populate(
                        Localisation.GetText($"{localisationIDPrefix}/header"),
                        Mustache.Replace(
                            Localisation.GetText($"{localisationIDPrefix}/text"),
                            new Dictionary<string, string> { { "modules", missingModuleNames } }
                        ),
                        Localisation.GetText(CONTINUE_TEXT_ID)
                    );
                    yield return statusDialog.RunCR();
                }
            }
        }
        protected void Update()
        {
            UpdatePinSpinner();
        }
        protected void UpdatePinSpinner()
        {
            // Acts only on transitions. Turning on activates the spinner and fades it in over 0.3
            // s; turning off fades it out and deactivates it when the tween completes.
            if (displayPinSpinner != displayPinSpinnerLastFrame)
            {
                if (displayPinSpinner)
                {
                    spinner.gameObject.SetActive(true);
                    spinner.DOFade(1, 0.3f);
                }
                else
                {
                    spinner.DOFade(0, 0.3f).OnComplete(() => spinner.gameObject.SetActive(false));
                }
            }
            displayPinSpinnerLastFrame = displayPinSpinner;
        }
        private IEnumerator ShowError(LicenseManager.ErrorCodes errorCode, bool addResetOption = false)
        {
            // Any loading UI left from provisioning is hidden before the error dialog appears.
            yield return WaitToHideLoading();

            string errorCodeString = errorCode.ToString();
            // Builds the key by lowercasing the enum name's first letter; for example,
            // SessionsExceeded gives errors/sessionsExceeded/header and
            // errors/sessionsExceeded/text.
            errorCodeString = char.ToLowerInvariant(errorCodeString[0]) + errorCodeString.Substring(1);

            string localisationIDPrefix = "errors/" + errorCodeString;
            Debug.Log("Error: " + localisationIDPrefix);

            yield return ShowError(localisationIDPrefix + "/header", localisationIDPrefix + "/text",
                    addResetOption ? "errors/reset" : "");
            
            // With a reset option offered, any selected option above 0 resets licensing and
            // reloads scene 0.
            if (addResetOption && statusDialog.SelectedOption > 0)
            {
                Singleton<LicenseManager>.Instance.Reset();
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            }
        }

        private IEnumerator ShowError(string headerLocaleID, string descriptionLocaleID, string resetLocaleID = "")
        {
            yield return statusDialog.RunCR(
                Localisation.GetText(headerLocaleID),
                Localisation.GetText(descriptionLocaleID),
                Localisation.GetText(CONTINUE_TEXT_ID),
                !string.IsNullOrEmpty(resetLocaleID) ? Localisation.GetText(resetLocaleID) : ""
            );
        }

        private IEnumerator ProvisionAndGetDeviceSettingsCR()
        {
            // One chance for internet to be activated
            yield return CheckInternetCR();

            yield return WaitToShowLoading();
            yield return licenseManager.PostDeviceProvisionRequest_CR();
            // A request that ends with an Unknown status is sent one more time.
            if(licenseManager.Status == LicenseManager.ErrorCodes.Unknown)
            {
                yield return licenseManager.PostDeviceProvisionRequest_CR();
            }
            
            yield return WaitToHideLoading();

            // If the status is still Unknown but the existing provisioning is valid, the rest of
            // the method is skipped and the current provisioning is kept.
            if (licenseManager.Status == LicenseManager.ErrorCodes.Unknown && licenseManager.ProvisioningValid)
            {
                Debug.LogWarning("The server appears to be unresponsive but provisioning is still valid so continuing");
                yield break;
            }

            if (licenseManager.Status != LicenseManager.ErrorCodes.OK)
            {
                // These checks are separate ifs, not else-ifs. After a specific branch runs,
                // execution still reaches the generic error with a reset option below, except
                // where NoClassAccess breaks out.
                if (licenseManager.Status == LicenseManager.ErrorCodes.UserInvalid)
                {
                    yield return ShowError(licenseManager.Status);
                    UserProfileManager.Instance.Reset();
                }
                if (licenseManager.Status == LicenseManager.ErrorCodes.DeviceUnregistered)
                {
                    yield return ShowError(licenseManager.Status);
                    licenseManager.Reset();
                    UnityEngine.SceneManagement.SceneManager.LoadScene(0); //demo
                }
                // NoClassAccess shows no dialog; it clears the profile and requests another pass
                // so code entry is offered again.
                if (licenseManager.Status == LicenseManager.ErrorCodes.NoClassAccess)
                {
                    UserProfileManager.Instance.Reset();

                    restartLicensingSequence = true; //re-run loop to let the learner either run demo or kiosk mode without a class
                    yield break; //skip rest of the code, which relies on a successful server provisioning
                }
                yield return ShowError(licenseManager.Status, true);
                restartLicensingSequence = true; //re-run loop to let the learner either run demo or kiosk mode without a class or available internet connection
                yield break; //skip rest of the code, which relies on a successful server provisioning
            }

            // With zero or fewer sessions left, SessionsExceeded is shown and a restart requested,
            // but device settings are still checked below in this pass.
            if (licenseManager.NumSessionsLeftBeforeProvisioning <= 0)
            {
                yield return ShowError(LicenseManager.ErrorCodes.SessionsExceeded, true);
                restartLicensingSequence = true; //re-run loop to let the learner either run demo or kiosk mode without a class
            }

            if (licenseManager.IsDeviceSettingsUpdateRequired())
            {
                yield return licenseManager.GetDeviceSettings_CR();

                if (UserProfileManager.Instance.UserSignedIn)
                {
                    bool complete = false;
                    // The callback ignores its error argument and only ends the wait, so a failed
                    // config fetch does not stop licensing.
                    UserProfileManager.Instance.GetConfigSession(err => { complete = true; });
                    yield return new WaitUntil(() => complete);
                }
            }

            if (licenseManager.lowSessionWarning)
                yield return ShowError("errors/lowSessions/header", "errors/lowSessions/text");
        }

        protected override IEnumerator TimelineCR()
        {
            AppSettings.SoftPauseAllowed = false;
            AppSettings.HardPauseAllowed = false; //needed for restarting/resetting this sequence at the right time

            ScreenFade.Active.Amount = 0;

            licenseManager = Singleton<LicenseManager>.Instance;

            // Check for launch parameters via KIOSK mode
            if (Singleton<IntentLaunchManager>.Instance.HasLaunchParameters)
            {
                // A launch with intent parameters skips code entry and demo setup entirely.
                yield return HandleIntentsLaunchCR();

                yield break; //don't continue with code entry or DEMO mode
            }

            do
            {
                // Ask for a code else move along as demo
                if (licenseManager.DeviceRequiresRegistration || restartLicensingSequence)
                {
                    restartLicensingSequence = false; //reset flag to not re-trigger code redemption infinetly
                    yield return RedeemAccessCode_CR();

                    // The success dialog appears only for an enrolled user who did not cancel into
                    // demo mode.
                    if (UserProfileManager.Instance.userProfile.userType == UserProfile.UserType.Enrolled && !AppSettings.DemoMode)
                    {
                        yield return statusDialog.RunCR(
                            Localisation.GetText($"dialog/codeEntry/registerDeviceSuccess/header"),
                            Localisation.GetText($"dialog/codeEntry/registerDeviceSuccess/text"),
                            Localisation.GetText(CONTINUE_TEXT_ID),
                            ""
                        );
                    }
                }
                if (AppSettings.DemoMode)
                {
                    UserProfileManager.Instance.Reset();
                    UserProfileManager.Instance.CreateAnonUserProfile();

                    // In demo mode the profile is replaced by an anonymous one. Without a stored
                    // device session token, the sequence ends here instead of checking in.
                    if(string.IsNullOrEmpty(AppSettings.Persistent.deviceSessionToken))
                    {
                        yield break;
                    }
                }

                if (licenseManager.ShouldCheckInToServer)
                {
                    yield return ProvisionAndGetDeviceSettingsCR();
                }
            }
            while (restartLicensingSequence);
        }

        private IEnumerator HandleIntentsLaunchCR()
        {
            // Each pass ends in one of four ways: with no internet, option 1 quits and any other
            // choice retries; a successful store-key login breaks out; otherwise a login error is
            // shown and the app quits.
            while (Singleton<IntentLaunchManager>.Instance.HasLaunchParameters)
            {
                if (!AppSettings.Features.Internet)
                {
                    yield return statusDialog.RunCR(Localisation.GetText($"{LICENCE_CONNECTION_ERROR_TEXT_ID}/header"),
                        Localisation.GetText($"{CONNECTION_ERROR_TEXT_ID}/text"),
                        Localisation.GetText(RETRY_TEXT_ID),
                        Localisation.GetText(QUIT_TEXT_ID));

                    if (statusDialog.SelectedOption == 1)
                    {
                        ApplicationExtensions.Quit(); //cancel
                        yield break;
                    }
                    else
                    {
                        continue; //check for internet again
                    }
                }

                yield return licenseManager.AppLoginIntegratorStore(Singleton<IntentLaunchManager>.Instance.GetStoreKey,
                        Singleton<IntentLaunchManager>.Instance.GetLaunchModule);
                // Kiosk mode and the launch module are set before the status is checked, so they
                // are already applied when a failed login leads to quitting.
                AppSettings.OperationMode = OperationModes.Kiosk;
                ConfigManager.Set("session/content", Singleton<IntentLaunchManager>.Instance.GetLaunchModule,
                        ConfigManager.Layer.Volatile);

                if (licenseManager.Status == LicenseManager.ErrorCodes.OK)
                    break;

                yield return statusDialog.RunCR(Localisation.GetText($"{LICENSE_LOGINSTOREKEY_ERROR_TEXT_ID}/header"),
                    Localisation.GetText($"{LICENSE_LOGINSTOREKEY_ERROR_TEXT_ID}/text"),
                    Localisation.GetText(QUIT_TEXT_ID),
                    "");

                ApplicationExtensions.Quit();
                yield break;
            }

            yield break;
        }

        IEnumerator WaitToShowLoading(string text = "")
        {
            SystemUIManager.Show(
                SystemUIManager.UIType.Loading,
                new SystemUIManager.PopupOptions("", text)
            );
            loadingShowing = true;

            yield return null;
        }

        IEnumerator WaitToHideLoading()
        {
            // Returns at once if WaitToShowLoading has not run; otherwise it waits until the hide
            // callback fires.
            if (!loadingShowing)
                yield break;

            bool loadingUIhidden = false;
            SystemUIManager.Hide(() => loadingUIhidden = true);

            yield return new WaitUntil(() => loadingUIhidden);
        }
    }
}
