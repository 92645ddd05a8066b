using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mibeza.UI;
using Mibeza.Utility;
using Proyecto26;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Mibeza
{
    /// <summary>
    /// Class  <c>DocumentBrowserUI</c> Lets the user choose which slide document to present in the scenario
    /// </summary>
    public class DocumentBrowserUI : MonoBehaviour
    {
        [SerializeField] [Header("Dialog UIs")] private DialogUI browserPanelDialogUI;
        [SerializeField] private DialogUI uploadPanelDialogUI;
        [SerializeField] private DialogUI previewPanelDialogUI;
        [SerializeField] private DialogUI loadingUI;

        [SerializeField] [Header("Slides browser panel setup")]
        private Transform slidesHolder;

        [SerializeField] [FormerlySerializedAs("slideTemplate")]
        private GameObject internalSlideButtonPrefab;

        [SerializeField] private GameObject userSlideButtonPrefab;
        [SerializeField] [FormerlySerializedAs("pagination")] private ScrollingWindow scrollingWindow;
        [SerializeField] private GameObject spinner;
        [SerializeField] private Button noSlidesButton;

        [SerializeField] [Header("Upload panel setup")]
        private Button openUploadPanelButton;

        [SerializeField] private Button closeUploadPanelButton;
        [SerializeField] private Button learnMorePanelButton;

        [SerializeField] [Header("Preview panel setup")]
        private Button confirmUserSlidesSelectionButton;

        [SerializeField] private Button pickAnotherButton;
        [SerializeField] private SlidePreviewTarget slidePreviewTarget;
        /// <summary>
        /// Throws if SelectedOption is outside documentsToDisplay, so read it only after a button
        /// has been clicked on the current list.
        /// </summary>
        public DocumentManager.Document SelectedDocument => documentsToDisplay[browserPanelDialogUI.SelectedOption];

        /// <summary>
        /// Set only once the browser has closed after a confirmed choice or the no-slides option;
        /// callers can poll it to know the selection step is over.
        /// </summary>
        [NonSerialized] public bool userConfirmedSelection = false;

        private List<DocumentManager.Document> documentsToDisplay;

        private const string BROWSER_ID = "browser";
        private const string UPLOAD_ID = "upload";
        private const string PREVIEW_ID = "preview";
        private string localisationID = "";

        /// <summary>
        /// Opens the document browser UI. If new Asset slides are added to the scenario, this method can be called again
        /// to refresh the menu.
        /// </summary>
        /// <param name="localisationID">
        /// The ID used to get the localised language values.
        /// </param>
        public async void OpenDocumentBrowser(string localisationID)
        {
            // Stored before loading because SetupBrowserPanel and the other panels build every
            // localisation key from this prefix.
            this.localisationID = localisationID;
            loadingUI.Show();
            // The list must be complete before PopulateDocumentsWindow runs, since one button is
            // made per entry and each button's index points into this list.
            await GetDocumentsDataToDisplay(Singleton<ScenarioManager>.Instance.CurrentScenario);
            loadingUI.Hide();
            PopulateDocumentsWindow();
            browserPanelDialogUI.Show();
        }

        /// <summary>
        /// Populates the documentsToDisplay list with data from  the server regarding user uploaded pdfs, then reads from the local
        /// file system the user pdfs. Lastly gets the information from the current scenario display assets.
        /// </summary>
        /// <param name="scenario">
        /// The scenario to extract the slide documents from.
        /// </param>
        private async Task GetDocumentsDataToDisplay(Scenario scenario)
        {
            // Rebuilt from scratch on every call so repeated opens or refreshes never keep stale
            // or duplicate entries.
            documentsToDisplay = new List<DocumentManager.Document>();
            // The server request also deletes local files the server no longer lists, so the local
            // scan below sees only files that are still valid.
            await Singleton<DocumentManager>.Instance?.GetUserDocumentsFromServer();

            // Null when the user documents folder does not exist yet; this line also assumes the
            // DocumentManager instance exists despite the null check above.
            FileInfo[] localUserDocuments = Singleton<DocumentManager>.Instance.GetLocalUserDocuments();
            if (localUserDocuments != null)
            {
                foreach (FileInfo localDocInfo in localUserDocuments)
                {
                    documentsToDisplay.Add(
                        new DocumentManager.Document(DocumentManager.DocumentLocation.UserDocuments, localDocInfo.FullName));
                }
            }

            // Server documents already on disk were added by the local scan, so only missing ones
            // are added here, keyed by the cleaned creation date in uniqueID so they can be
            // downloaded on selection.
            if (Singleton<DocumentManager>.Instance?.userDocumentsOnServer.Length > 0)
            {
                foreach (UserDocument userDocumentOnServer in Singleton<DocumentManager>.Instance.userDocumentsOnServer)
                {
                    // Same layout DownloadFile writes to: a subfolder named from the cleaned
                    // creation date, then the file name.
                    string relativePath = userDocumentOnServer.created.RemoveSpecialCharactersFromString() + "/" +
                                          userDocumentOnServer.name;
                    if (!DocumentManager.CheckUserDocumentExistsAtPath(
                            Path.Combine(DocumentManager.GetUserDocumentsPath(), relativePath)))
                    {
                        documentsToDisplay.Add(new DocumentManager.Document(DocumentManager.DocumentLocation.UserDocuments,
                                                                            relativePath,
                                                                            userDocumentOnServer.created.RemoveSpecialCharactersFromString()));
                    }
                }
            }

            if (scenario.displayAssets)
            {
                foreach (SlideDocument slideDocument in scenario.displayAssets.slideDocuments)
                {
                    foreach (SlideDocumentPerLanguage slideDocumentPerLanguage in slideDocument.pdfDocuments)
                    {
                        // Substring match, so a language code list holding the current code, or a
                        // longer code containing it, makes the deck appear.
                        if (slideDocumentPerLanguage.languageCode.Contains(AppSettings.CurrentLanguageCode))
                        {
                            // Built-in decks have an empty uniqueID, which is how
                            // UserSelectedSlides knows to skip the download step.
                            documentsToDisplay.Add(new DocumentManager.Document(DocumentManager.DocumentLocation.DisplayAssets,
                                                                                slideDocument.id,
                                                                                "",
                                                                                slideDocument.hasSpeakerNotes));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Allows to refresh from outside the UI.
        /// </summary>
        public void Refresh()
        {
            // Runs without awaiting; the refresh completes in the background and its exceptions
            // are not observed here.
            RefreshUserDocuments();
        }
        /// <summary>
        /// Refreshes the list of user documents from the server if necessary and updates the documentsToDisplay list,
        /// then populates the browser window.
        /// </summary>
        private async Task RefreshUserDocuments()
        {
            spinner.SetActive(true);
            await GetDocumentsDataToDisplay(Singleton<ScenarioManager>.Instance.CurrentScenario);
            spinner.SetActive(false);
            SetupBrowserPanel();
            // Scrolls back to the first page because the list length may have changed.
            scrollingWindow.GoTo(0);
        }

        /// <summary>
        /// Method to populate the window panel for the browser, upload, and preview panels.
        /// </summary>
        private void PopulateDocumentsWindow()
        {
            SetupBrowserPanel();
            SetupUploadPanel();
            SetupPreviewPanel();
        }

        /// <summary>
        /// This method is used to populate the browser panel with the list of documents.
        /// There are two different prefabs that are used to draw the list: one for documents coming from display assets
        /// and the other for documents uploaded by the user.
        /// </summary>
        private void SetupBrowserPanel()
        {
            noSlidesButton.onClick.RemoveAllListeners();
            noSlidesButton.onClick.AddListener(()=>UserSelectedNoSlides());
            browserPanelDialogUI.transform.FindInChildren("Title").GetComponent<TextMeshProUGUI>().text =
                Localisation.GetText($"{localisationID}/{BROWSER_ID}/title");
            browserPanelDialogUI.transform.FindInChildren("Description").GetComponent<TextMeshProUGUI>().text =
                Localisation.GetText($"{localisationID}/{BROWSER_ID}/description");
            browserPanelDialogUI.transform.FindInChildren("AddPresentationButton").GetComponentInChildren<TextMeshProUGUI>()
                                .text = Localisation.GetText($"{localisationID}/{BROWSER_ID}/addPresentationButton");
            browserPanelDialogUI.transform.FindInChildren("NoSlides_Button").GetComponentInChildren<TextMeshProUGUI>()
                                .text = Localisation.GetText($"{localisationID}/{BROWSER_ID}/noSlides");

            // Immediate destroy so old buttons are gone before ScrollingWindow.Init measures the
            // new children.
            slidesHolder.DestroyImmediateChildren();
            for (int index = 0; index < documentsToDisplay.Count; index++)
            {
                // Copied per iteration so each click lambda keeps its own index rather than the
                // final loop value.
                int buttonNumber = index;
                SlideUI newSlideInstance = null;
                switch (documentsToDisplay[index].location)
                {
                    case DocumentManager.DocumentLocation.UserDocuments:
                        newSlideInstance = Instantiate(userSlideButtonPrefab, slidesHolder).GetComponent<SlideUI>();
                        newSlideInstance.slideTitle.text =
                            Path.GetFileNameWithoutExtension(documentsToDisplay[index].retrieveID);
                        newSlideInstance.slideDescription.text =
                            Localisation.GetText($"{localisationID}/{BROWSER_ID}/userSlideDescription");
                        break;
                    case DocumentManager.DocumentLocation.DisplayAssets:
                        string[] splitLocalisationID = localisationID.Split('/');
                        // Built-in deck texts live under the first segment of the localisation ID,
                        // e.g. "scenarioA/slides" gives keys like "scenarioA/deckId/title".
                        string  generalLocalisationID = splitLocalisationID[0];
                        newSlideInstance = Instantiate(internalSlideButtonPrefab, slidesHolder).GetComponent<SlideUI>();
                        newSlideInstance.slideTitle.text =
                            Localisation.GetText($"{generalLocalisationID}/{documentsToDisplay[index].retrieveID}/title");
                        newSlideInstance.slideDescription.text = Localisation.GetText(
                            $"{generalLocalisationID}/{documentsToDisplay[index].retrieveID}/description");
                        break;
                    default:
                        break;
                }

                // The button name carries the list index.
                newSlideInstance.button.name = buttonNumber.ToString();
                newSlideInstance.button.onClick.AddListener(() => StartCoroutine(UserSelectedSlides(buttonNumber)));
            }

            scrollingWindow.Init();
        }

        /// <summary>
        /// Method to change the user selections state to have the instructor no slides in the session. Close the document browser.
        /// </summary>
        private void UserSelectedNoSlides()
        {
            Singleton<ScenarioManager>.Instance.currentSession.SetState("userSlidesSelection", "noSlidesSelected");
            CloseDocumentBrowser();
        }

        /// <summary>
        /// Method that stores the slide selection and, if the user selected an uploaded document, checks
        /// whether it is necessary to download the document before assigning the slide selection. Then shows the preview panel.
        /// Method to get the selected document and prepare slides for the screen.
        /// </summary>
        /// <param name="buttonNumber">The button number used to get the selected document from the
        /// documentsToDisplay list.</param>
        private IEnumerator UserSelectedSlides(int buttonNumber)
        {
            // Records the clicked index so SelectedDocument resolves to this entry for the rest of
            // the method.
            browserPanelDialogUI.ButtonClicked(buttonNumber);
            
            // A non-empty uniqueID means a server document that was not on disk when the list was
            // built.
            if (!string.IsNullOrEmpty(SelectedDocument.uniqueID))
            {
                UserDocument userDocumentOnServer = Singleton<DocumentManager>.Instance.userDocumentsOnServer.ToList().Find((UserDocument e) =>
                    e.created.RemoveSpecialCharactersFromString() == SelectedDocument.uniqueID);
                // retrieveID becomes a full path here, replacing the relative path, so later code
                // can read the file directly.
                SelectedDocument.retrieveID = Path.Combine(DocumentManager.GetUserDocumentsPath(),
                                              userDocumentOnServer.created.RemoveSpecialCharactersFromString(),
                                              userDocumentOnServer.name);

                // Checked again because the file may have been downloaded by an earlier selection
                // of the same entry.
                if (!DocumentManager.CheckUserDocumentExistsAtPath(SelectedDocument.retrieveID))
                {
                    spinner.SetActive(true);
                    // Waits for the download before the session state and slide preparation use
                    // the path; a failed download is only logged.
                    yield return Singleton<DocumentManager>.Instance.DownloadFile(userDocumentOnServer.url,
                        userDocumentOnServer.created.RemoveSpecialCharactersFromString(), userDocumentOnServer.name);
                    spinner.SetActive(false);
                }
            }
           
            // Saved in the session state so it persists when the browser closes and the session is
            // saved.
            Singleton<ScenarioManager>.Instance.currentSession.SetState("userSlidesSelection", SelectedDocument.retrieveID);

            Singleton<SlidesManager>.Instance.PrepareSlidesForScreens(SelectedDocument, slidePreviewTarget);

            // The preview panel opens only after the browser has finished hiding.
            browserPanelDialogUI.Hide(() => previewPanelDialogUI.Show());
        }

        /// <summary>
        /// Sets up the upload panel, displaying different descriptions to user depending on whether they're logged in.
        /// </summary>
        private void SetupUploadPanel()
        {
            uploadPanelDialogUI.transform.FindInChildren("Title").GetComponent<TextMeshProUGUI>().text =
                Localisation.GetText($"{localisationID}/{UPLOAD_ID}/title");

            // Only enrolled users get the logged-in text; every other user type sees the
            // learn-more button.
            if (Singleton<UserProfileManager>.Instance.userProfile.userType == UserProfile.UserType.Enrolled)
            {
                uploadPanelDialogUI.transform.FindInChildren("Description").GetComponent<TextMeshProUGUI>().text =
                    Localisation.GetText($"{localisationID}/{UPLOAD_ID}/userLoggedIn");
                learnMorePanelButton.gameObject.SetActive(false);
            }
            else
            {
                uploadPanelDialogUI.transform.FindInChildren("Description").GetComponent<TextMeshProUGUI>().text =
                    Localisation.GetText($"{localisationID}/{UPLOAD_ID}/userNotLoggedIn");
                learnMorePanelButton.gameObject.SetActive(true);
                learnMorePanelButton.onClick.RemoveAllListeners();
                learnMorePanelButton.onClick.AddListener((() =>
                {
                    Application.OpenURL(Localisation.GetText($"{localisationID}/{UPLOAD_ID}/learnMoreURL"));
                }));
            }

            openUploadPanelButton.onClick.RemoveAllListeners();
            openUploadPanelButton.onClick.AddListener(() =>
            {
                RequestHelper request = new RequestHelper
                {
                    Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, PostUserSendMessage.Url(Singleton<UserProfileManager>.Instance?.userProfile.ID)),
                    Headers = new Dictionary<string, string>
                        {
                            {"apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing)},
                            {"appBundleVersion", BuildInfo.BUNDLE_VERSION}
                        },
                    Body = new PostUserSendMessage {type = "upload-instructions"}
                };

                // Fire-and-forget: the upload panel opens whether or not the instruction message
                // request succeeds.
                RestClient.Post<PostUserSendMessage>(request).Then(response => { Debug.Log(response); })
                          .Catch(ex => { Debug.LogError(ex); });
                browserPanelDialogUI.Hide(() => uploadPanelDialogUI.Show());
            });
            
            closeUploadPanelButton.onClick.RemoveAllListeners();
            closeUploadPanelButton.onClick.AddListener(()=> uploadPanelDialogUI.Hide(()=>browserPanelDialogUI.Show()));
        }

        /// <summary>
        /// Sets up the preview panel, all texts are in the current language.
        /// </summary>
        private void SetupPreviewPanel()
        {
            previewPanelDialogUI.transform.FindInChildren("Title").GetComponent<TextMeshProUGUI>().text =
                Localisation.GetText($"{localisationID}/{PREVIEW_ID}/title");
            previewPanelDialogUI.transform.FindInChildren("Description").GetComponent<TextMeshProUGUI>().text =
                Localisation.GetText($"{localisationID}/{PREVIEW_ID}/description");
            
            // Confirming closes the whole browser, which saves the session and sets
            // userConfirmedSelection.
            confirmUserSlidesSelectionButton.onClick.RemoveAllListeners();
            confirmUserSlidesSelectionButton.onClick.AddListener((() => previewPanelDialogUI.Hide(()=> CloseDocumentBrowser())));
            pickAnotherButton.onClick.RemoveAllListeners();
            pickAnotherButton.onClick.AddListener((()=> previewPanelDialogUI.Hide(()=>browserPanelDialogUI.Show())));
        }

        /// <summary>
        /// Close the document browser by first hiding the current panel.
        /// </summary>
        private void CloseDocumentBrowser()
        {
            // The save, screen cleanup and confirmation flag run in the hide callback, so they
            // happen only after the panel has finished hiding.
            browserPanelDialogUI.Hide(() =>
            {
                Singleton<ScenarioManager>.Instance.SaveCurrentSessionToLocalStorage();
                Singleton<SlidesManager>.Instance.CleanUpScreens();
                userConfirmedSelection = true;
            });
        }

        /// <summary>
        /// Cleans up the screens when destroying the object.
        /// </summary>
        private void OnDestroy()
        {
            // Clears the preview screens even if the browser is destroyed without a confirmed
            // choice.
            Singleton<SlidesManager>.Instance.CleanUpScreens();
        }
    }
}
