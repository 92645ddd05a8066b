using System.Collections.Generic;
using Animancer;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;

namespace Mibeza
{
    /// <summary>
    /// Handles the display of Documents, namely .pdfs that can be loaded into a PDF renderer, 
    /// The .pdf assets are stored in DisplayAssets, or in the User Documents folder if it was uploaded by a user
    /// This Singleton "prepares" PDFs to be shown via PDF Renderer and display on screens (like Laptops and Presentation Boards)
    /// or just to be shown on the app
    /// </summary>
    public class SlidesManager : Singleton<SlidesManager>
    {
        public const string USER_SLIDES_SELECTION = "userSlidesSelection";
        public const string NO_SLIDES_SELECTED = "noSlidesSelected";

        [System.NonSerialized] public DocumentManager.Document currentDocument; //this will be set when the event that calls PrepareSlidesForScreens is called
        private string id; //the current ID of the display using slides. Used to populate speaker notes

        private bool laptopScreenMaximised; //do not modify outside of ChangeLaptopScreenSize

        [Header("World space screens")]
        [SerializeField] private Canvas canvasTemplate; //used to clone the world space screens when being activated

        public int SlideCount //Total slide count if a (valid) SlidePresentation or PDF Document 
        {
            get {
                return currentPDFDocument == null ? 0 : currentPDFDocument.GetPageCount();
            }
        }
        public int CurrentSlideIndex //Current slide index if a (valid) SlidePresentation or PDF Document 
        {
            get {
                return currentPDFDocument == null ? 0 : currentSlideIndex;
            }
        }

        public SlidesControlVRRemote CurrentVRControl
        {
            get {
                return slidesControlVRRemote;
            }
        }

        private int currentSlideIndex;

        private Texture2D currentTexture;
        private Sprite currentSprite;

        private PDFDocument currentPDFDocument; //We use a HSA library that has its own PDF renderer (PDFDocument), this is our renderer
                                                //This library offers the best support and stability for PDFs on all platforms
                                                //As slides are rendered into 2D sprites or images we can support them on world space screens or on the app

        private WorldSpaceDisplayScreen[] screensToDisplaySlides;
        private WorldSpaceDisplayScreen notesScreen;

        private List<RawImage> targetImages;

        //A reference to the laptop in the scene if present (there will always be a laptopPrefab scene)
        private RectTransform laptopPrefab;

        //A reference to the AR Slides Controller, if we are not in VR this variable will never be used
        private SlidesControlVRRemote slidesControlVRRemote;

        private const string LAPTOP_SCREEN_ID = "Laptop";
        private const string TV_SCREEN_ID = "TV";

        /// <summary>
        /// SlidePageChanged is called whenever the page for a slides presentation is changed, either via the in-app UI
        /// or via VR/AR controls 
        /// </summary>
        public System.Action<int> SlidePageChanged;

        /// <summary>
        /// SlidePageIndexUpdated is called whenever the page for a slides presentation is changed, either via the in-app UI
        /// or via VR/AR controls. It includes the maximum number to be able to index/page properly on the app UI
        /// </summary>
        public System.Action<int, int> SlidePageIndexUpdated;

        /// <summary>
        /// After we prepare the Document (PDF or SlidePresentation(our ScriptableObject)) we call this method to
        /// setup all the relevant screens for presenting it and set it up relevant environment
        /// </summary>
        /// <param name="document">
        /// The Document can be either a PDF or an instantiated SlidePresenation that was loaded 
        /// from the Display Assets list in ScenarioData or the user selection asset in Local Storage
        /// We use a ScriptableObject instead of deserializing an object as there instances are LoadAssets which reduces garbage collection
        /// </param>
        /// <param name="slidePreviewTarget">
        /// If we are interesting to preview the document on the Instructor App as opposed to sending it to work space screens
        /// at this moment screensToDisplay will be null and the slidePreviewTarget will be the one receiving the slides via its RawImage
        /// </param>
        /// <param name="displayOnTVScreens">The DocumentDisplayRequestEvent will enable display on TV Screens</param>
        /// <param name="presentationMode">The DocumentDisplayRequestEvent will enable this to turn on presentationMode at Laptop screens</param>
        /// <param name="localisationID">
        /// To access the speaker notes, we need this relevant information on the UI/world space
        /// components that can call upon the requirement to show a set of slides/presentation and that will be used to provide the correct
        /// localisation ID to fetch the correct notes
        /// </param>
        public void PrepareSlidesForScreens(DocumentManager.Document document, SlidePreviewTarget slidePreviewTarget = null,
            bool displayOnTVScreens = false, bool presentationMode = false, string localisationID = "")
        {
            // The page index is reset before the new document is loaded, so a new deck always
            // opens on its first page.
            Initialise();
            currentDocument = document;
            id = localisationID;  //Only relevant to presentation mode at the moment

            //We are either loading data from local storage (when loading the application on HMDs and mobile devices)
            if (document.location == DocumentManager.DocumentLocation.UserDocuments)
            {
                byte[] userPDF = DocumentManager.Instance.GetUserDocumentByPath(document.retrieveID);

                // A user document is read from its bytes in local storage, while a bundled one
                // comes from the locale-specific PDFAsset.
                currentPDFDocument = new PDFDocument(userPDF);
            }
            //Or we are loading data from the AddressableAssets that are stored with our Application
            else
            {
                PDFAsset pdfAsset = ScenarioManager.Instance.CurrentScenario.displayAssets.Get(document.retrieveID).GetPDFAssetForCurrentLocale();

                currentPDFDocument = new PDFDocument(pdfAsset.m_FileContent);
            }

            SetupAllScreens(slidePreviewTarget, displayOnTVScreens, presentationMode);
        }

        public DocumentManager.Document GetUserSelectedDocument()
        {
            //Retrieve the correct ID from DisplayAssets or Local Storage (Application.persistentDataPath + /Documents)
            var id = Mustache.Replace("{{" + USER_SLIDES_SELECTION + "}}", ScenarioManager.Instance.currentSession.GetStates());
            var displayAsset = ScenarioManager.Instance.CurrentScenario.displayAssets.Get(id);

            // If the id is found in user documents, that takes priority over a display asset with
            // the same id. If neither exists, location keeps its default value.
            var userDocument = DocumentManager.Instance.GetUserDocumentByPath(id);
            var displayAssetDocument = displayAsset?.GetPDFAssetForCurrentLocale();

            DocumentManager.Document doc = new DocumentManager.Document
            {
                retrieveID = id,
                hasNotes = displayAsset != null? displayAsset.hasSpeakerNotes : false
            };

            //Check if we need to look into local storage or Assets for the documentable
            if (userDocument != null)
            {
                doc.location = DocumentManager.DocumentLocation.UserDocuments;
            }
            else if (displayAssetDocument)
            {
                doc.location = DocumentManager.DocumentLocation.DisplayAssets;
            }

            return doc;
        }

        public void ChangePageIndex(int direction)
        {
            currentSlideIndex += direction;
            // The index is clamped to the first and last page, so paging past either end stays on
            // it. If the document has no pages the upper bound is -1 and Clamp returns -1.
            currentSlideIndex = Mathf.Clamp(currentSlideIndex, 0, currentPDFDocument.GetPageCount() - 1);

            //Inform external classes that the page changed (normally they will update their UIs)
            SlidePageChanged?.Invoke(currentSlideIndex);
            SlidePageIndexUpdated?.Invoke(currentSlideIndex, SlideCount);

            //Update the target images via the Raw Image component (the World Space Screens for e.g. the Laptop)
            UpdateAllTargetImages();
        }

        /// <summary>
        /// If we have a Slide Controller that is not present at the scene, for e.g. VR and AR controllers, and we want to explicitly go
        /// to a specific page we would call this method from the UI
        /// </summary>
        /// <param name="pageIndex"></param>
        public void GoToPage(int pageIndex)
        {
            // Unlike ChangePageIndex, this index is not clamped. Callers must pass a value from 0
            // to SlideCount-1, otherwise GetPage receives an out-of-range page.
            currentSlideIndex = pageIndex;

            //Inform external classes that the page changed (nomrmally they will update their UIs)
            SlidePageChanged?.Invoke(currentSlideIndex);
            SlidePageIndexUpdated?.Invoke(currentSlideIndex, SlideCount);

            //Update the target images via the Raw Image component (the World Space Screens for e.g. the Laptop)
            UpdateAllTargetImages();
        }

        //Used for interactivity demo
        public void ChangeLaptopScreenSize()
        {
            // The flag toggles, so calls must alternate. The scale is doubled and then halved, and
            // the position is lifted by half the rect height and then reset to zero.
            laptopScreenMaximised = !laptopScreenMaximised;
            if (laptopScreenMaximised)
            {
                laptopPrefab.localScale = new Vector3(laptopPrefab.localScale.x * 2, laptopPrefab.localScale.y * 2, 1);
                laptopPrefab.anchoredPosition = new Vector2(0, laptopPrefab.rect.height / 2f);
            }
            else
            {
                laptopPrefab.localScale = new Vector3(laptopPrefab.localScale.x / 2, laptopPrefab.localScale.y / 2, 1);
                laptopPrefab.anchoredPosition = new Vector2(0, 0);
            }
        }

        /// <summary>
        /// This method takes the appropriate action to set up displaying on screens,
        /// it does this by calling babysitter methods based on the input bools for all Screens (in presentation mode, on app, in VR/AR)
        /// </summary>
        /// <param name="slidePreviewTarget">if the target is for presentation mode and the slides will show in the work place screens
        /// this component will be null</param>
        /// <param name="displayOnTVScreens"></param>
        /// <param name="presentationMode"></param>
        private void SetupAllScreens(SlidePreviewTarget slidePreviewTarget, bool displayOnTVScreens, bool presentationMode)
        {
            // The list is rebuilt on every prepare, so screens from an earlier document stop
            // receiving textures.
            targetImages = new List<RawImage>(); //Contains all the raw image components that we need to update once slides change
            screensToDisplaySlides = null;

            //Target TV as well as laptop screens 
            if (displayOnTVScreens || presentationMode)
            {
                // This flag is true when notes are not shown. User uploads, or documents without
                // notes, get a normal slide canvas on the laptop. Otherwise the laptop becomes the
                // notes screen.
                var shouldShowNotes = currentDocument.location == DocumentManager.DocumentLocation.UserDocuments || !currentDocument.hasNotes;

                //Get a reference to the flat screens
                screensToDisplaySlides = Object.FindObjectsOfType<WorldSpaceDisplayScreen>();
                foreach (WorldSpaceDisplayScreen screen in screensToDisplaySlides)
                {
                    //Set the commands, it will clean the display, restore it and populate it with the data it needs
                    screen.ClearDisplayForSlide();
                    screen.RestoreDisplay();

                    // When notes are used, the laptop keeps its own slide UI for notes and gets no
                    // cloned canvas or target image. That is why it is skipped with continue.
                    if (screen.GetName() == LAPTOP_SCREEN_ID && !shouldShowNotes)
                    {
                        notesScreen = screen;
                        notesScreen.SetCommand($"{id}_presentationNotes");
                        notesScreen.ClearDisplayForSlide(false);
                        // This RectTransform is later used both for resizing the laptop screen and
                        // as the root for the notes texts.
                        laptopPrefab = notesScreen.Slide.GetComponent<RectTransform>();
                        continue;
                    }

                    //Create and display an exact copy of the prefab on top of the Laptop and TV  Screens
                    var UIPrefab = Object.Instantiate(canvasTemplate);
                    UIPrefab.name = "prefab";

                    targetImages.Add(Scenegraph.Find(UIPrefab.gameObject, "targetRawImage").GetComponent<RawImage>());
                    screen.SetUI(UIPrefab);
                    
                    // This checks the GameObject name, whereas the notes branch checks GetName().
                    // Both are compared against "Laptop".
                    if (screen.name == LAPTOP_SCREEN_ID)
                    {
                        laptopPrefab = screen.Slide.GetComponent<RectTransform>();
                    }
                }
            }

            //Target slide preview window, we need to update the UIs that show the slides on our app
            if (slidePreviewTarget)
            {
                targetImages.Add(slidePreviewTarget.targetRawImage.GetComponent<RawImage>());
            }

            if (presentationMode)
            {
                //Spawn our AR Slide Controller
                if (AppSettings.Features.VR)
                {
                    SpawnRemoteController();
                }

                // The notes are populated here and again inside UpdateAllTargetImages. The second
                // call uses the same index.
                UpdateNotesOnScreen();
            }

            //Update the target images via the Raw Image component (the World Space Screens for e.g. the Laptop)
            UpdateAllTargetImages();
        }

        /// <summary>
        /// If we are on presentation, we want to show notes taken from the Laptop, and list them in world space UI
        /// </summary>
        private void UpdateNotesOnScreen()
        {
            //Make sure you update this if you change the text files
            //So far we have only decided to use one format to show speaker notes
            var lastKey = $"{id}/{currentDocument.retrieveID}/pageNote{currentSlideIndex}";

            //Find the canvas stored with the laptop prefab and populate it with the localised text keys
            if (notesScreen && laptopPrefab)
            {
                notesScreen?.PopulateTexts(laptopPrefab.gameObject, lastKey);
            }
        }

        /// <summary>
        /// Send a message to spawn the AR slides controller
        /// </summary>
        private void SpawnRemoteController()
        {
            // The remote is looked up once and then cached. If none exists in the scene,
            // SpawnController will throw.
            if (!slidesControlVRRemote)
            {
                slidesControlVRRemote = FindObjectOfType<SlidesControlVRRemote>();
            }
            slidesControlVRRemote.SpawnController();
            slidesControlVRRemote.registerInput = true;
        }

        /// <summary>
        /// This method gets the PDF page and updates the Raw Image component of screens registered with it
        /// some preview targets may be searching for other options than rendering a texture
        /// </summary>
        private void UpdateAllTargetImages()
        {
            // The previous texture is destroyed before a new one is rendered, otherwise every page
            // turn would leak a Texture2D.
            DestroyGeneratedObjects();

            //Use the PDF Renderer to update a texture
            PDFPage page = currentPDFDocument.GetPage(currentSlideIndex);
            // The page is rendered at twice its reported page size so it stays sharp when shown on
            // large world space screens. Its width and height are truncated to int.
            currentTexture = currentPDFDocument.Renderer.RenderPageToTexture(page, (int)page.GetPageSize(2f).x,  (int)page.GetPageSize(2f).y);
            // The page is disposed as soon as it has been rendered, because only the texture is
            // kept after this point.
            page.Dispose();

            //Update all Raw Images with that new texture, make sure it is scaled correctly for the 404x224 
            //rectangles our UIs have or in any other way we want to present these textures (ratio is not forced)
            foreach (var image in targetImages)
            {
                // Each target image is resized to fit a 404x224 box while keeping the page's
                // aspect ratio. Textures of any size are accepted, and the image rect is changed
                // rather than the texture.
                image.rectTransform.sizeDelta = CalculateCorrectImageSize(currentTexture.width, currentTexture.height, 404, 224);
                image.texture = currentTexture;
            }

            //Call this if we need to update notes
            UpdateNotesOnScreen();
        }

        /// <summary>
        /// CalculateCorrectImageSize will return a new size without changing the source texture
        /// that way we can ensure we show clean and undistorted images e.g. we may have a demo for maintenance 
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="maxWidth"></param>
        /// <param name="maxHeight"></param>
        /// <returns></returns>
        private Vector2 CalculateCorrectImageSize(int width, int height, int maxWidth, int maxHeight)
        {
            int newWidth;
            int newHeight;

            //Clamp it to the highest value that still fits in the UI
            if (width / height > maxWidth / maxHeight)
            {
                newWidth = maxWidth;
                // The multiplication is done before the division so integer truncation loses as
                // little as possible. For example, 2000x900 with a 404 width gives 404*900/2000 =
                // 181.
                newHeight = (newWidth * height) / width;
            }
            else
            {
                newHeight = maxHeight;
                newWidth = (newHeight * width) / height;
            }

            return new Vector2(newWidth, newHeight);
        }

        private void Initialise()
        {
            currentSlideIndex = 0;
            laptopScreenMaximised = false;
        }

        //Reset the world space canvases if they have been activated at all
        public void CleanUpScreens()
        {
            if (screensToDisplaySlides != null && screensToDisplaySlides.Length > 0)
            {
                foreach (var screen in screensToDisplaySlides)
                {
                    // Screens may have been destroyed during a scene change, so null entries are
                    // skipped.
                    screen?.ResetDisplay();
                }
                screensToDisplaySlides = null;
            }

            //If we were in VR we need to remove the slides controller
            if (AppSettings.Features.VR)
            {
                if (slidesControlVRRemote)
                {
                    slidesControlVRRemote.registerInput = false;
                }
                RemoveVRSlidesController();
            }

            DestroyGeneratedObjects();
            // The PDF document is disposed here but the field is not cleared. A new prepare is
            // needed before paging again.
            currentPDFDocument?.Dispose();
        }

        public void RemoveVRSlidesController()
        {
            if (AppSettings.Features.VR && slidesControlVRRemote)
                slidesControlVRRemote.DestroyController();
        }

        private void DestroyGeneratedObjects()
        {
            if(currentTexture)
                Destroy(currentTexture);
            if (currentSprite)
                Destroy(currentSprite);
        }

        private void OnDestroy()
        {
            CleanUpScreens();
        }
    }
}
