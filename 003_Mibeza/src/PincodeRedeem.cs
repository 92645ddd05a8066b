/*
 * Runs the invite-code entry dialog when enabled: it shows a keyboard, waits for the user to
 * submit a code, cancel, or log in as a guest when forced login allows guests, and loops on
 * failures after a localised error popup. A successful redemption refreshes content, warns about
 * missing units, swaps the avatar if the signed-in user changed, shows a welcome popup and asks
 * content selection to skip ahead. Leaving the loop closes the panel and restarts content
 * selection. A busy flag, polled each frame, fades a spinner during licence calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.Avatars;
using Mibeza.Content;

public class PincodeRedeem : MonoBehaviour
{
    [SerializeField] private KeyboardUI codeEntryUI;
    [SerializeField] private CanvasGroup spinner;

    private ContentSelectionSequence contentSelectionSequence;
    /// <summary>
    /// busyLastFrame holds the value last applied to the spinner, so UpdateBusy acts only when busy
    /// changes.
    /// </summary>
    private bool busy = false;
    private bool busyLastFrame = false;
    private ApplicationUI applicationUI;

    /// <summary>
    /// Wait is the idle value each round; the UI callbacks overwrite it with the user's choice.
    /// </summary>
    private enum CodeEntryActionState
	{
        Wait,
        Cancel,
        CreateGuest,
        RedeemCode
	}

    private void OnEnable()
    {
        applicationUI = FindObjectOfType<ApplicationUI>();
        StartCoroutine(EnterInviteCodeCR());
    }

    private IEnumerator EnterInviteCodeCR()
    {
        var licenseManager = Singleton<LicenseManager>.Instance;
        CodeEntryActionState codeEntryActionState;
        contentSelectionSequence = FindObjectOfType<ContentSelectionSequence>();

        // Guest login is offered only when guests are allowed and login is forced; forced login
        // without guests leaves the cancel button text empty.
        bool allowGuests = ConfigManager.GetBool("allowGuests");

        string cancelButtonText = ContentSelectionSequence.ForceMibezaGoLogin
            ? allowGuests
                ? Localisation.GetText("dialog/codeEntry/guestLoginButton")
                : ""
            : Localisation.GetText("dialog/codeEntry/cancelButton");

        codeEntryUI.Populate(cancelButtonText);
        // In that case the cancel button doubles as guest login, so the same callback yields
        // CreateGuest instead of Cancel.
        if (allowGuests && ContentSelectionSequence.ForceMibezaGoLogin)
        {
            codeEntryUI.OnCancel(() => codeEntryActionState = CodeEntryActionState.CreateGuest);
        }
        else
        {
            codeEntryUI.OnCancel(() => codeEntryActionState = CodeEntryActionState.Cancel);
        }

        // The callbacks assign the coroutine's own local, captured by the lambdas, which is how
        // the WaitUntil below sees the choice.
        codeEntryUI.OnSelection((v) => codeEntryActionState = CodeEntryActionState.RedeemCode);

        var exitCondition = false;
        while (!exitCondition)
        {
            // Reset before each showing so a choice from the previous round cannot end the wait at
            // once.
            codeEntryActionState = CodeEntryActionState.Wait;
            yield return codeEntryUI.ShowCR();
            yield return new WaitUntil(() => codeEntryActionState != CodeEntryActionState.Wait);

            switch (codeEntryActionState)
            {
                case CodeEntryActionState.CreateGuest:
                    busy = true;
                    yield return licenseManager.CreateGuestUser_CR();
                    busy = false;

                    // A failed guest creation leaves exitCondition false, so after the popup the
                    // keyboard is shown again.
                    if (licenseManager.Status != LicenseManager.ErrorCodes.OK)
                    {
                        // The error key is the status name with its first letter lowercased, so a
                        // status named SomeError reads errors/someError/header and
                        // errors/someError/text.
                        string errorString = licenseManager.Status.ToString();
                        errorString = char.ToLowerInvariant(errorString[0]) + errorString.Substring(1);
                        yield return SystemUIManager.Instance.ShowCR(
                            SystemUIManager.UIType.FitText,
                            new SystemUIManager.PopupOptions(Localisation.GetText("errors/" + errorString + "/header"), Localisation.GetText("errors/" + errorString + "/text"), Localisation.GetText("OK"))
                        );
                    }
                    else
                    {
                        exitCondition = true;
                    }
                    break;
                case CodeEntryActionState.Cancel:
                    exitCondition = true;
                    break;
                case CodeEntryActionState.RedeemCode:
                    // Captured before redeeming so that a profile change caused by the redemption
                    // can be detected afterwards.
                    var currentUser = Singleton<UserProfileManager>.Instance.userProfile.ID;
                    busy = true;
                    yield return licenseManager.RedeemCode_CR(codeEntryUI.Result);
                    busy = false;

                    if (licenseManager.Status != LicenseManager.ErrorCodes.OK)
                    {
                        string errorString = licenseManager.Status.ToString();
                        errorString = char.ToLowerInvariant(errorString[0]) + errorString.Substring(1);
                        string errorPath = "errors/" + errorString;
                        yield return SystemUIManager.Instance.ShowCR(
                            SystemUIManager.UIType.FitText,
                            new SystemUIManager.PopupOptions(Localisation.GetText(errorPath + "/header"), Localisation.GetText(errorPath + "/text"), Localisation.GetText("BACK"))
                        );
                    }
                    else
                    {
                        // Content is refreshed first so the missing-unit check runs against the
                        // updated content.
                        contentSelectionSequence.UpdateAvailableContent();
                        var missingModuleIds = Singleton<ScenarioManager>.Instance.MissingUnits();
                        // Missing units only produce an informational popup; the login flow
                        // continues either way.
                        if (missingModuleIds.Count > 0)
                        {
                            string errorPath = "errors/missingClassContent";
                            // IDs a and b become "a,b", substituted for the modules placeholder in
                            // the localised text.
                            string missingModules = string.Join(",", missingModuleIds);

                            yield return SystemUIManager.Instance.ShowCR(
                                SystemUIManager.UIType.FitText,
                                new SystemUIManager.PopupOptions(
                                    Localisation.GetText(errorPath + "/header"),
                                    Mustache.Replace(Localisation.GetText(errorPath + "/text"), new Dictionary<string, string>() { { "modules", missingModules } }),
                                    Localisation.GetText("CONTINUE"))
                            );
                        }

                        if (currentUser != Singleton<UserProfileManager>.Instance.userProfile.ID)
                        {
                            BSLogger.Log($"User changed from {currentUser} to {Singleton<UserProfileManager>.Instance.userProfile.ID}", BSLogger.LogClassification.Info);
                            string avatarName = Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName();
                            var loadAvatarOperation = AddressablesManager.LoadAvatarAsync(avatarName);
                            // The avatar load is awaited even when the name is empty; only the
                            // avatar change is skipped then.
                            yield return new WaitUntil(()=>loadAvatarOperation.IsCompleted);
                            if (!string.IsNullOrEmpty(avatarName))
                            {
                                yield return Singleton<AvatarManager>.Instance.ChangeUserAvatarCR(avatarName);
                            }
                        }

                        yield return SetupModuleLaunchStateFromConfig();

                        // END CONDITION:
                        exitCondition = true;

                        // login now prepares to continue
                        ContentTracker.openCourseOverview = false;
                        ContentTracker.ResetSelections();
                        contentSelectionSequence.RequestSkip();
                    }
                    break;

                default:
                    Debug.LogError("Should not get here!");
                    break;
            }
        }

        // Reached after cancel, guest success or redemption success; each closes the panel and
        // restarts content selection.
        applicationUI.CloseCurrentlyOpenPanel();
        contentSelectionSequence.Restart();
    }

    /// <summary>
    /// Shows a welcome popup only when the profile has an ID; the text differs for shared and
    /// personal devices, with its {userName} and {className} tokens filled from the profile.
    /// </summary>
    private IEnumerator SetupModuleLaunchStateFromConfig()
    {
        var userProfileManager = Singleton<UserProfileManager>.Instance;
        var classId = userProfileManager.userProfile.userSessionConfig.classLearnerId;
        var username = userProfileManager.userProfile.ID;
        var dialogPath = "dialog/codeEntry/";

        if (!string.IsNullOrEmpty(username))
        {
            var loginMessageTitle = Localisation.GetText(dialogPath + "userLogin/header");
            var loginMessageContent = AppSettings.SharedDevice ? Localisation.GetText(dialogPath + "userLogin/sharedDeviceText") : Localisation.GetText(dialogPath + "userLogin/personalDeviceText");
            loginMessageContent = loginMessageContent.Replace("{userName}", userProfileManager.userProfile.displayName);
            loginMessageContent = loginMessageContent.Replace("{className}", userProfileManager.userProfile.userSessionConfig.className);
            yield return SystemUIManager.Instance.ShowCR(
                SystemUIManager.UIType.FitText,
                new SystemUIManager.PopupOptions(loginMessageTitle, loginMessageContent, Localisation.GetText("CONTINUE"))
            );
        }
    }

    private void Update()
    {
        UpdateBusy();
    }

    private void UpdateBusy()
    {
        // Acts only on a change; on show the spinner is activated first so its fade-in is visible,
        // and on hide it is deactivated once the 0.3 s fade-out completes.
        if (busy != busyLastFrame)
        {
            if (busy)
            {
                spinner.gameObject.SetActive(true);
                spinner.DOFade(1f, 0.3f);
            }
            else
            {
                spinner.DOFade(0f, 0.3f).OnComplete(() =>
                {
                    spinner.gameObject.SetActive(false);
                });
            }
            busyLastFrame = busy;
        }
    }
}
