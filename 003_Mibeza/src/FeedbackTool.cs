/*
 * Lets a developer-mode user report a problem while inside content: the report button opens a
 * panel and soft-pauses, and submitting uploads a screenshot and the full log, then creates a
 * feedback entry that references their returned file IDs. Upload runs these steps strictly in
 * order, waiting on flags set by both success and failure callbacks, so a failed file upload is
 * left out of the file list rather than stopping the submission. Update keeps submit disabled
 * while a submission runs or the comment is empty, and fileIds and submitting are reset at the end
 * for the next report.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Proyecto26;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;
using Mibeza;
using Mibeza.Utility;

public class FeedbackTool : MonoBehaviour
{
    public Button reportButton;
    public GameObject feedbackPanel;

    public Button closeFeedbackPanelButton;

    public TMP_InputField commentInput;
    public Button submitButton;
    public TMP_Text sendStatus;

    private const string TOKEN = "YOUR_SHORTCUT_API_TOKEN";

    private const string CONTENT_TYPE = "application/json";
    private const string PROJECT_ID = "2";
    private string epicID = "3382";
    /// <summary>
    /// Filled by the two upload callbacks and sent with the feedback entry; cleared after each
    /// submission so IDs do not carry over.
    /// </summary>
    private List<int> fileIds = new List<int>();

    private string descriptionToUpload;

    private ScenarioManager scenarioManager;
    private UserProfileManager userProfileManager;

    private bool submitting;

    private void Start()
    {
        // Start runs after the first OnEnable, so the listeners already exist; they read
        // scenarioManager and userProfileManager only when clicked, by which time Start has set
        // them.
        gameObject.SetActive(ConfigManager.GetBool("developerMode", false));
        scenarioManager = Singleton<ScenarioManager>.Instance;
        userProfileManager = Singleton<UserProfileManager>.Instance;
    }

    private void OnEnable()
    {
        feedbackPanel.SetActive(false);
        submitting = false;
        // OnEnable clears earlier runtime listeners first, so each re-enable leaves one handler on
        // each button.
        reportButton.onClick.RemoveAllListeners();
        reportButton.onClick.AddListener(() =>
        {
            reportButton.gameObject.SetActive(false);
            feedbackPanel.SetActive(true);
            MenuActions.SetSoftPauseState(true);
        });

        submitButton.onClick.RemoveAllListeners();
        submitButton.onClick.AddListener(() =>
        {
            // epicID is a field, so once a unit with feedback available sets it, later submissions
            // from units without feedback keep that value rather than the initial one.
            if(scenarioManager.CurrentUnitInfo.feedbackAvailable){
                epicID = scenarioManager.CurrentUnitInfo.epicID;
            }
            descriptionToUpload = CreateDescription();
            StartCoroutine(Upload());
        });

        closeFeedbackPanelButton.onClick.RemoveAllListeners();
        closeFeedbackPanelButton.onClick.AddListener(() =>
        {
            HideReportFeedbackPanel();
        });

    }

    IEnumerator Upload()
    {
        submitting = true;

        // ScreenCapture writes the file later, not during this call, so the coroutine polls until
        // it exists. ToFileTime in the name gives each submission its own files.
        string screenshotPath = Path.Combine(Application.persistentDataPath, "screenshot" + System.DateTime.Now.ToFileTime() + ".png");
        ScreenCapture.CaptureScreenshot(screenshotPath);
        yield return new WaitUntil(() => File.Exists(screenshotPath));

        string logPath = Path.Combine(Application.persistentDataPath, "log" + System.DateTime.Now.ToFileTime() + ".txt");
        File.WriteAllText(logPath, DebugLogFormatter.FormatLogs(BSLogger.GetAllLogs()));
        yield return new WaitUntil(() => File.Exists(logPath));

        WWWForm screenshotFormData = new WWWForm();
        screenshotFormData.AddBinaryData("file", File.ReadAllBytes(screenshotPath), Path.GetFileName(screenshotPath));

        WWWForm logFormData = new WWWForm();
        logFormData.AddBinaryData("file", File.ReadAllBytes(logPath), Path.GetFileName(logPath));

        RequestHelper screenshotUploadRequest = new RequestHelper
        {
            Uri = ShortcutImageUpload.APICALL,
            Headers = new Dictionary<string, string>
            {
                {"Shortcut-Token", TOKEN},
            },
            FormData = screenshotFormData
        };

        RequestHelper logUploadRequest = new RequestHelper
        {
            Uri = ShortcutImageUpload.APICALL,
            Headers = new Dictionary<string, string>
            {
                {"Shortcut-Token", TOKEN},
            },
            FormData = logFormData
        };

        bool complete = false;
        bool logComplete = false;
        bool imageComplete = false;

        // The log is uploaded and awaited before the screenshot, so when both succeed fileIds
        // holds the log's ID first.
        RestClient.Post(logUploadRequest).Then(response =>
        {
            // The response's first and last characters are dropped before parsing, since
            // JsonUtility reads a single object, not a top-level array.
            var id = JsonUtility.FromJson<ShortcutImageUploadResponse>(RemoveBrackets(response.Text));
            fileIds.Add(id.id);
            logComplete = true;
        }).Catch(ex =>
        {
            Debug.LogError("Log Submission failed:" + ex.Message);
            sendStatus.text = "Log Submission Failed - Please contact Mibeza Dev team";
            logComplete = true;
        });

        yield return new WaitUntil(() => logComplete);
        //Screenshot upload request
        RestClient.Post(screenshotUploadRequest).Then(response =>
        {
            var id = JsonUtility.FromJson<ShortcutImageUploadResponse>(RemoveBrackets(response.Text));
            fileIds.Add(id.id);
            imageComplete = true;
        }).Catch(ex =>
        {
            Debug.LogError("Screenshot submission failed: " + ex.Message);
            sendStatus.text = "Screenshot Submission Failed - Please contact Mibeza Dev team";
            imageComplete = true;
        });

        yield return new WaitUntil(() => imageComplete);

        RequestHelper feedbackUploadRequest = new RequestHelper
        {
            Uri = ShortcutFeedbackUpload.APICALL,

            Headers = new Dictionary<string, string>
            {
                {"Content-Type", CONTENT_TYPE},
                {"Shortcut-Token", TOKEN}
            },

            Body = new ShortcutFeedbackUpload
            {
                name = commentInput.text,
                epic_id = epicID,
                project_id = PROJECT_ID,
                description = descriptionToUpload,
                file_ids = fileIds.ToArray()
            }
        };
        
        // The request is sent before the input is locked and the status set; the coroutine then
        // waits for either callback.
        RestClient.Post(feedbackUploadRequest).Then(response =>
        {
            complete = true;
            sendStatus.text = "Submission Sent";
        }).Catch(ex =>
        {
            complete = true;
            sendStatus.text = "Submission Failed - Please contact Mibeza Dev team";
        });

        commentInput.interactable = false;
        sendStatus.text = "Submitting...";
        yield return new WaitUntil(() => complete);

        // Cleanup runs after success or failure: temporary files are deleted, fileIds cleared and
        // submitting reset, and the status line stays for two seconds before being cleared.
        commentInput.text = String.Empty;
        commentInput.interactable = true;
        File.Delete(screenshotPath);
        File.Delete(logPath);
        screenshotFormData = null;
        fileIds.Clear();
        submitting = false;
        yield return new WaitForSeconds(2f);
        sendStatus.text = String.Empty;
    }

    private void Update()
    {
        if (submitting || string.IsNullOrEmpty(commentInput.text))
        {
            submitButton.interactable = false;
        }
        else
        {
            submitButton.interactable = true;
        }

        // Checked every frame, so the report button is usable only while StepSequencer reports
        // being inside content.
        reportButton.interactable = StepSequencer.Instance.InsideContent();
    }

    /// <summary>
    /// Builds the feedback description: one labelled line each for the reporter's profile fields,
    /// the app build version and the platform.
    /// </summary>
    string CreateDescription()
    {
        var uploadDescription = "[Reported By]: " + userProfileManager.userProfile.displayName +
            "\n[Reporter ID]: " + userProfileManager.userProfile.ID +
            "\n[Current Avatar]: " + userProfileManager.userProfile.currentAvatar +
            "\n[User Type]: " + userProfileManager.userProfile.userType.ToString() +
            "\n[App Version]: " + AppSettings.BuildVersion +
            "\n[App Platform]: " + AppSettings.Platform.ToString()
            ;

        return uploadDescription;
    }

    private string RemoveBrackets(string currentString)
    {
        // Removes one character from each end without checking them; for example [{"id":7}]
        // becomes {"id":7}. Input shorter than two characters throws.
        return currentString.Substring(1, currentString.Length - 2);
    }

    private void HideReportFeedbackPanel()
    {
        // Undoes what the report button did: hides the panel, lifts the soft pause, shows the
        // report button and clears the status and comment.
        feedbackPanel.SetActive(false);
        MenuActions.SetSoftPauseState(false);
        reportButton.gameObject.SetActive(true);
        sendStatus.text = String.Empty;
        commentInput.text = String.Empty;
    }
}
