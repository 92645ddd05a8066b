/*
 * Presents the avatars as a paged grid, lets the user highlight one, and loads the chosen avatar
 * before reporting its ID. Populate sets everything up in a fixed order: cached references, then
 * the grid of two-item columns, pagination, optional keyboard navigation, and finally a highlight
 * on the profile's current avatar. Item clicks only move the highlight, while the select button
 * loads the avatar asynchronously and calls the single onSelection listener only if loading
 * succeeds. avatarMenuItems and itemIDs share indices, and currentlySelectedIndex points into
 * both. On errors it logs and routes through the error manager, whose callback invokes onCancel.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Mibeza.Avatars;

namespace Mibeza
{
    public class AvatarSelectionUI : UIPanel, IReturnsSelection<string>
    {
        [SerializeField]
        Transform columnParent;
        [SerializeField]
        GameObject columnPrefab;
        [SerializeField]
        GameObject itemPrefab;
        /// <summary>
        /// Holds the item objects in itemIDs order, so an index here matches the same index in
        /// itemIDs.
        /// </summary>
        List<GameObject> avatarMenuItems = new List<GameObject>();
        /// <summary>
        /// Column objects in creation order; the last entry is the column that newly created items
        /// are added to.
        /// </summary>
        List<Transform> itemPageObjs = new List<Transform>();
        [Header("Highlight")]
        [SerializeField]
        private RectTransform highlightRectTransform;
        [SerializeField]
        private Color selectedBackgroundColor;
        [SerializeField]
        private Color originalBackgroundColor;

        [Header("Pagination")]
        [SerializeField]
        private Pagination pagination;

        [Header("Text Fields")]
        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private TextMeshProUGUI instructionsText;

        [Header("Buttons")]
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private Button selectButton;

        [Header("Loading UIs")]
        public GameObject loadingUI;

        private string[] itemIDs;
        private string rootLocalisationID;
        /// <summary>
        /// Index into both itemIDs and avatarMenuItems; CleanUp resets it to 0.
        /// </summary>
        private int currentlySelectedIndex = 0;
        private CanvasGroup highlightCanvasGroup;
        private Transform highlightOriginalParent;
        private CanvasGroup columnCanvasGroup;
        public bool backButtonEnabled;
        private Action<string> onSelection;
        private Action onCancel;

        /// <summary>
        /// Listeners are added on enable and removed on disable, so enabling the panel again
        /// doesn't stack duplicate handlers.
        /// </summary>
        private void OnEnable()
        {
            columnCanvasGroup.alpha = 0f;
            backButton.onClick.AddListener(BackButtonPressed);
            selectButton.onClick.AddListener(SelectionButtonPressed);
        }

        private void OnDisable()
        {
            backButton.onClick.RemoveListener(BackButtonPressed);
            selectButton.onClick.RemoveListener(SelectionButtonPressed);
        }

        public void Populate(string[] _itemIDs)
        {
            try
            {
                // References come first because GenerateAvatarGrid, the highlight code and the
                // fades all use the cached canvas groups and highlight parent.
                SetupReferences();
                itemIDs = _itemIDs;
                GenerateAvatarGrid();
                pagination.Setup();
                SetupKeyboardNavigation();
                HighlightAvatarByID(UserProfileManager.Instance.userProfile.currentAvatar);
            }
            catch (Exception e)
            {
                ShowErrorPopup("(Populate)", e);
            }
        }

        public void HighlightAvatarByID(string id)
        {
            try
            {
                // An ID that isn't found gives -1, which falls back to the first avatar.
                int idx = Array.FindIndex(itemIDs, x => x == id);
                idx = idx == -1 ? 0 : idx;
                SetSelectedAvatarIndex(idx);
                // Pagination is aimed two items before the selection, e.g. index 5 gives
                // GotoItem(3), and index 0 or 1 passes a negative value.
                pagination.GotoItem(idx - 2);
                highlightRectTransform.gameObject.SetActive(true);
                columnCanvasGroup.alpha = 0f;
                columnCanvasGroup.DOFade(1f, 0.2f);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                ShowErrorPopup("(HighlightAvatarByID)", e);
            }
        }

        public void SetBackButton(bool enabled)
        {
            if (backButton == null) return;
            backButton.gameObject.SetActive(enabled);
        }

        /// <summary>
        /// The ID is stored even while the panel is inactive, so GenerateAvatarGrid can apply the
        /// header and text keys later; the texts are only written while the object is active in the
        /// hierarchy.
        /// </summary>
        public void SetCustomText(string rootLocalisationID)
        {
            this.rootLocalisationID = rootLocalisationID;
            if (!gameObject.activeInHierarchy) return;
            titleText.text = Localisation.GetText($"{rootLocalisationID}/header");
            instructionsText.text = Localisation.GetText($"{rootLocalisationID}/text");
        }

        public void CleanUp()
        {
            avatarMenuItems.Clear();
            Scenegraph.DestroyChildren(columnParent);
            itemPageObjs.Clear();
            currentlySelectedIndex = 0;
            highlightCanvasGroup.alpha = 0f;
            // Puts the highlight back under its original parent so it no longer sits inside an
            // avatar item from the grid being cleared.
            highlightRectTransform.SetParent(highlightOriginalParent, false);
        }

        private void BackButtonPressed()
        {
            BSLogger.Log("Avatar Selection - Back button pressed");
            onCancel?.Invoke();
        }

        private void SelectionButtonPressed()
        {
            BSLogger.Log("Avatar Selection - Selection button pressed");
            LoadNewAvatarAsync();
        }

        private void GenerateAvatarGrid()
        {
            try
            {
                AvatarManager avatarManager = AvatarManager.Instance;
                for (int i = 0; i < itemIDs.Length; i++)
                {
                    // A new column starts on every even index, so each column holds two avatars,
                    // e.g. 5 IDs give columns at 0, 2 and 4, the last holding one item.
                    if (i % 2 == 0)
                    {
                        GameObject go = Instantiate(columnPrefab, columnParent);
                        itemPageObjs.Add(go.transform);
                    }
                    var itemPageObj = itemPageObjs[itemPageObjs.Count - 1];
                    GameObject current = Instantiate(itemPrefab, itemPageObj.Find("VerticalGroup"));
                    // assign image
                    Image image = current.transform.Find("Mask/AvatarImage").GetComponent<Image>();
                    image.sprite = avatarManager.avatarBank.GetAvatarInfoByID(itemIDs[i]).closeupImage;
                    image.preserveAspect = true;
                    // assign button
                    Button button = current.GetComponent<Button>();
                    avatarMenuItems.Add(button.gameObject);
                    // The loop index is copied into a local so each click handler keeps its own
                    // avatar index rather than sharing the loop variable.
                    int currentAvaar = i;
                    button.onClick.AddListener(() => HandleSelectPressed(currentAvaar));
                }
                backButton?.gameObject.SetActive(backButtonEnabled);
                SetCustomText(rootLocalisationID);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                ShowErrorPopup("(GenerateAvatarGrid", e);
            }
        }

        private void HandleSelectPressed(int index)
        {
            SetSelectedAvatarIndex(index);
        }

        private void UpdateHighlight()
        {
            // The highlight is reparented onto the selected item and centred there, then faded in
            // from transparent over 0.2 seconds.
            highlightRectTransform.SetParent(avatarMenuItems[currentlySelectedIndex].transform, false);
            highlightRectTransform.anchoredPosition = Vector3.zero;
            highlightRectTransform.GetComponent<Image>().enabled = true;
            highlightCanvasGroup.alpha = 0f;
            highlightCanvasGroup.DOFade(1f, 0.2f);
            //Deselect all images
            avatarMenuItems[currentlySelectedIndex].transform.Find("Mask/AvatarImage").GetComponent<Image>().sprite = AvatarManager.Instance.avatarBank.GetAvatarInfoByID(itemIDs[currentlySelectedIndex]).closeupImageSmile;
            avatarMenuItems[currentlySelectedIndex].transform.Find("Mask").GetComponent<Image>().color = selectedBackgroundColor;
            for (int i = 0; i < avatarMenuItems.Count; i++)
            {
                if (i != currentlySelectedIndex)
                {
                    avatarMenuItems[i].transform.Find("Mask/AvatarImage").GetComponent<Image>().sprite = AvatarManager.Instance.avatarBank.GetAvatarInfoByID(itemIDs[i]).closeupImage;
                    avatarMenuItems[i].transform.Find("Mask").GetComponent<Image>().color = originalBackgroundColor;
                }
            }
        }

        /// <summary>
        /// async void, so all failures must be handled inside; the try/catch/finally makes sure the
        /// loading UI is always hidden again.
        /// </summary>
        private async void LoadNewAvatarAsync()
        {
            try
            {
                loadingUI.SetActive(true);
                // The current user avatar is unloaded before the new one loads, which is why the
                // catch block has to reload the profile's avatar.
                AvatarManager.Instance.UnloadAvatar("User");
                AddressablesManager.UnloadUserAvatar();
                var id = itemIDs[currentlySelectedIndex];
                var status = await AddressablesManager.LoadAvatarAsync(id);
                if (!status.passed)
                {
                    // A failed load status is turned into an exception so it goes through the same
                    // recovery path as a thrown error.
                    throw new Exception(status.message);
                }
                AddressablesManager.UnloadUserAvatar();
                // Listeners get the new ID only when loading succeeded; on failure only the popup
                // appears.
                onSelection?.Invoke(id);
            }
            catch (Exception e)
            {
                // Recovery reloads the avatar still stored in the profile, then logs and shows the
                // trouble-loading popup.
                await AddressablesManager.LoadAvatarAsync(UserProfileManager.Instance.userProfile.currentAvatar);
                AvatarManager.Instance.LoadAndSetupUserAvatar(UserProfileManager.Instance.userProfile.currentAvatar);
                Debug.LogException(e);
                SystemUIManager.Show(SystemUIManager.UIType.Standard, new SystemUIManager.PopupOptions("", Localisation.GetText("dialog/troubleLoadingAvatar/text"), Localisation.GetText("OK")));
            }
            finally
            {
                loadingUI.SetActive(false);
            }
        }

        private void PlayAvatarAnnouncement()
        {
            // Announces only when the screenReader config flag is on; the gender, age and race
            // enum names are lowercased before being passed on.
            if (ConfigManager.GetBool("screenReader", false))
            {
                string id = itemIDs[currentlySelectedIndex];
                AvatarBank.AvatarInfo avatarInfo = AvatarManager.Instance.avatarBank.GetAvatarInfoByID(id);
                var gender = Enum.GetName(typeof(Gender), avatarInfo.gender);
                var ageGroup = Enum.GetName(typeof(AgeGroup), avatarInfo.ageGroup);
                var raceGroup = Enum.GetName(typeof(RaceGroup), avatarInfo.raceGroup);
                Announcements.PlayAvatarAnnouncement(gender.ToLower(), ageGroup.ToLower(), raceGroup.ToLower());
            }
        }

        private void SetupKeyboardNavigation()
        {
            // Keyboard navigation is set up only when its config flag is on and a UIWindow is on
            // this object.
            if (!ConfigManager.GetBool("keyboardNavigation", false)) return;
            var uiWindow = GetComponent<UIWindow>();
            if (uiWindow != null)
            {
                uiWindow.SetupUIElements();
            }
        }

        /// <summary>
        /// Every change of selection runs through here, so the announcement and highlight always
        /// follow the stored index.
        /// </summary>
        private void SetSelectedAvatarIndex(int index)
        {
            currentlySelectedIndex = index;
            PlayAvatarAnnouncement();
            UpdateHighlight();
        }

        private void SetupReferences()
        {
            highlightCanvasGroup = highlightRectTransform.GetComponent<CanvasGroup>();
            highlightOriginalParent = highlightRectTransform.parent;
            columnCanvasGroup = columnParent.GetComponent<CanvasGroup>();
        }

        private void ShowErrorPopup(string logMessage, Exception ex)
        {
            Debug.LogException(ex);
            // The error callback invokes onCancel, so an error is handled like the user backing
            // out.
            ErrorHandlingManager.Instance.HandleError("E013", logMessage, () => onCancel?.Invoke(), true);
        }

        /// <summary>
        /// Each call replaces the previous listener instead of adding one; OnCancel works the same
        /// way.
        /// </summary>
        public void OnSelection(Action<string> listener)
        {
            onSelection = listener;
        }
        public void OnCancel(Action listener)
        {
            onCancel = listener;
        }
    }
}
