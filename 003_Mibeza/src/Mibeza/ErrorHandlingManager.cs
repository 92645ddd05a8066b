/*
 * Turns an error code into a dashboard report and a localised error popup. HandleError looks the
 * code up in errorBank, reports the resolved ID with the stack trace, and then builds the popup.
 * The popup's single button action is chosen by the error's button type. Localisation keys are
 * built from the "unity_errors" table, the error ID and a field name, so each error needs its own
 * title and description entries, plus a label entry for custom buttons. The helper class supplies
 * the checkpoint action and a sample custom callback.
 */
using System.Linq;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    public static class ErrorHandlingHelpers
    {
        public static UI.DialogUI GetErrorDialogUI()
        {
            // Takes the first UI option registered for the Error popup type and returns its
            // dialog.
            return SystemUIManager.Instance.uiOptions.Where(uiOption => uiOption.popupType == SystemUIManager.UIType.Error).FirstOrDefault().dialogUI;
        }

        public static void ErrorSampleCallback()
        {
            UnityEngine.Debug.LogError("simple demo of a custom behaviour");
        }

        public static void ShowCheckpointPanel()
        {
            // Turns the checkpoint selection's close button off before opening the Checkpoints
            // panel.
            var applicationUI = UnityEngine.Object.FindObjectOfType<ApplicationUI>();
            applicationUI.GetCheckpointSelectionUI().SetCloseButtonState(false);
            applicationUI.OpenPanel(ApplicationUI.PanelType.Checkpoints);
        }
    }


    /// <summary>
    /// Error-handling class. This is the 1 channel through which all errors must go.
    /// Error definitions are stored in ErrorBank.asset.
    /// </summary>
    public class ErrorHandlingManager : Singleton<ErrorHandlingManager>
    {
  
        public ErrorBank errorBank;

        private const string ILOC_ERROR_TAB = "unity_errors";
        private const string ILOC_ERROR_TITLE = "errorTitle";
        private const string ILOC_ERROR_DESC = "errorDescription";

        private const string ILOC_ERROR_CUSTOM_LABEL = "customButtonLabel";
        private const string ILOC_CHECKPOINT_BUTTON_LABEL = "CheckpointButtonLabel";
        private const string ILOC_LEAVE_BUTTON_LABEL = "LeaveButtonLabel";
        private const string ILOC_QUIT_BUTTON_LABEL = "QuitButtonLabel";

        private const string REPORT_ERROR_KEY = "Error code";
        private const string MESSAGE = "Custom error";

        [HideInInspector]
        public delegate void CustomCallback();

        private delegate void ButtonCallback();

        public void HandleError(string errorCode, string stackTrace, CustomCallback customCallback = null, bool hardpause = true)
        {
            // The report and the popup keys use error.ID, the value the bank resolved, rather than
            // the errorCode passed in.
            ErrorBank.Error error = errorBank.GetErrorByID(errorCode);
            string id = error.ID;

            // The report is sent before the popup is shown.
            SendReport(id, stackTrace);

            // Alert user
            SetupErrorPopup(error, id, customCallback, hardpause);
        }

        private void SetupErrorPopup(ErrorBank.Error error, string errorId, CustomCallback customCallback = null, bool hardpause = true)
        {
            // The ApplicationUI lookup runs once, while the popup is set up, and the LeaveUnit
            // lambda captures it, so the button press does not search the scene again.
            var applicationUI = UnityEngine.Object.FindObjectOfType<ApplicationUI>();

            ButtonCallback buttonCallback;

            var buttonText = "";
            switch(error.ErrorButton)
            {
                case ErrorButtonType.Checkpoint:
                    UnityEngine.Debug.LogError($"{ILOC_ERROR_TAB}/{ILOC_CHECKPOINT_BUTTON_LABEL}");
                    buttonText = Localisation.GetText($"{ILOC_ERROR_TAB}/{ILOC_CHECKPOINT_BUTTON_LABEL}");
                    UnityEngine.Debug.LogError($"==> " + buttonText);
                    buttonCallback = () =>
                    {
                        ErrorHandlingHelpers.ShowCheckpointPanel();
                    };
                    break;
                case ErrorButtonType.LeaveUnit:
                    buttonText = Localisation.GetText($"{ILOC_ERROR_TAB}/{ILOC_LEAVE_BUTTON_LABEL}");
                    buttonCallback = () =>
                    {
                        applicationUI.LeaveModule();
                    };
                    break;
                case ErrorButtonType.QuitApp:
                    buttonText = Localisation.GetText($"{ILOC_ERROR_TAB}/{ILOC_QUIT_BUTTON_LABEL}");
                    buttonCallback = () =>
                    {
                        ApplicationExtensions.Quit();
                    };
                    break;
                case ErrorButtonType.Custom:
                    // Custom labels are per error, for example
                    // "unity_errors/<errorId>/customButtonLabel". With no customCallback the
                    // button invokes nothing.
                    buttonText = Localisation.GetText($"{ILOC_ERROR_TAB}/{errorId}/{ILOC_ERROR_CUSTOM_LABEL}");
                    buttonCallback = () =>
                    {
                        customCallback?.Invoke();
                    };
                    break;
                // Unlisted button types get an empty label and a callback that does nothing.
                default:
                    // Use default values
                    buttonText = "";
                    buttonCallback = () => { return; };
                    break;
            }


            // The popup is given one button label, and the index handler runs buttonCallback only
            // for index 0, that button.
            SystemUIManager.Show(SystemUIManager.UIType.Error,
            new SystemUIManager.PopupOptions
            (
                Localisation.GetText($"{ILOC_ERROR_TAB}/{errorId}/{ILOC_ERROR_TITLE}"),
                Localisation.GetText($"{ILOC_ERROR_TAB}/{errorId}/{ILOC_ERROR_DESC}"),
                buttonText
            ),
            0,
            (index) =>
            {
                if(index == 0)
                {
                    buttonCallback();
                }
            },
            onCompleteShow: () =>
            {
                // The hard pause state is applied only once the popup has finished showing.
                MenuActions.SetHardPauseState(hardpause, true);
            },
                hardpause
            );
        }

        /// <summary>
        /// The error code is attached as user metadata only around this one Send. It is then
        /// blanked so that later reports do not carry it.
        /// </summary>
        private void SendReport(string errorCode, string stackTrace)
        {
            DashboardReporter.SetUserMetadata(REPORT_ERROR_KEY, errorCode);
            // For errorCode "E42" the log title becomes "Custom error: E42".
            DashboardReporter.Send(logTitle: MESSAGE + ": " + errorCode, stackTrace: stackTrace);
            DashboardReporter.SetUserMetadata(REPORT_ERROR_KEY, "");
        }

    }
}
