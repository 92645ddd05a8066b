/*
 * Attaches user and app details to Unity crash reports and turns custom errors into logged
 * exceptions. UpdateProfileInformation reads the current profile, account and language settings
 * and writes each one through SetUserMetadata. SetUserMetadata catches and logs any failure, so an
 * error in crash-report metadata never reaches the caller. Send builds a MibezaErrorException from
 * a title and a stack trace and hands it to Debug.LogException.
 */
using Mibeza;
using UnityEngine;
using Mibeza.Utility;
using UnityEngine.CrashReportHandler;

public class DashboardReporter
{
    /// <summary>
    /// Keys under which values appear in the crash-report metadata.
    /// </summary>
    public const string ORGANISATION_ID = "Organisation ID";
    public const string USER_PROFILE_ID = "User Profile ID";
    public const string MODE = "Current Mode";
    public const string USER_TYPE = "User Type";
    public const string SCENARIO_ID = "Scenario ID";
    public const string SESSION_ID = "Session ID";
    public const string AVATAR_NAME = "Selected Avatar";
    public const string APP_LANGUAGE = "App Language";
    public const string MODULE_LANGUAGE = "Module Language";
    public const string MICROPHONE_ID = "Microphone ID";
    public const string SPEECH_RECOGNITION = "Speech Recognition";
    public const string ACTIVITY_HANDLER = "Activity handler - data error";

    /// <summary>
    /// Reads UserProfileManager.Instance.userProfile directly, so the profile must be loaded before
    /// this is called.
    /// </summary>
    public static void UpdateProfileInformation()
    {
        SetUserMetadata(USER_PROFILE_ID, UserProfileManager.Instance.userProfile.ID);
        SetUserMetadata(ORGANISATION_ID, AppSettings.Persistent.accountID); 
        SetUserMetadata(APP_LANGUAGE, AppSettings.CurrentLanguageCode);
        SetUserMetadata(USER_TYPE, UserProfileManager.Instance.userProfile.userType.ToString());
        SetUserMetadata(MODE, AppSettings.GetUsageMode().ToString());
    }

    public static void SetUserMetadata(string key, string value)
    {
        try
        {
            // Writing to the same key again replaces the earlier value.
            CrashReportHandler.SetUserMetadata(key, value);
        }
        catch (System.Exception exception)
        {
            Debug.LogError($"Dashboard error occurred: {exception.Message} {exception.StackTrace}");
        }
    }
    
    public static void Send(string logTitle, string stackTrace)
    {
        Debug.LogException(new MibezaErrorException(logTitle, stackTrace));
    }
}
