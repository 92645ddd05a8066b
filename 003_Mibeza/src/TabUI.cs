using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// Generates a dynamic tabbed UI at runtime
/// </summary>
public class TabUI : MonoBehaviour
{
    [Serializable]
    public class TabData
    {
        /// <summary>
        /// Used in the button and page object names, so IDs must be unique for lookups by name to
        /// work.
        /// </summary>
        public string tabID;
        public string tabDisplayName;
        public Sprite icon;
    }

    public string CurrentTabID => currentTabID;

    [SerializeField, Header("Tab UI")]
    private GameObject tabPrefab;
    [SerializeField]
    private Transform tabParent;
    [SerializeField]
    private Color tabSelected;
    [SerializeField]
    private Color tabUnselected;

    [SerializeField, Header("Tab Pages")]
    private GameObject tabPagePrefab;
    [SerializeField]
    private Transform tabPageContainer;

    [Header("Pagination")]
    [SerializeField]
    private bool tabPagesContainPagination = true;
    [SerializeField]
    private Pagination pagination;

    [Header("Layout")]
    [SerializeField]
    private bool expandTabPageIfOnlyOneTab;

    /// <summary>
    /// Static, so it is shared by every TabUI and is only invoked if something has assigned it.
    /// </summary>
    public static UnityEvent<string> OnTabPressed;

    private string currentTabID;

    private const string PAGE_NAME_PREFIX = "Page_";
    private const string TAB_NAME_PREFIX = "Tab_";

    private List<Transform> tabPages = new List<Transform>();
    private List<GameObject> tabButtons = new List<GameObject>();

    /// <summary>
    /// Creates and registers a new tab
    /// </summary>
    /// <param name="tabData">Data containing tab ID and display name</param>
    /// <returns>Tab page holder transform</returns>
    public Transform CreateTab(TabData tabData)
    {
        try
        {
            //Tab Button
            GameObject tabButton = Instantiate(tabPrefab, tabParent);
            tabButton.name = TabButtonName(tabData.tabID);
            // Buttons and pages are added in the same order; HideEmptyTabs pairs them by index.
            tabButtons.Add(tabButton);

            var label = tabButton.GetComponentInChildren<TMP_Text>();
            if (label != null)
            {
                // Falls back to the ID when no display name is given.
                label.text = string.IsNullOrEmpty(tabData.tabDisplayName) ? tabData.tabID : tabData.tabDisplayName;
            }

            var button = tabButton.GetComponent<Button>();
            if (button != null)
            {
                // Clears any listeners baked into the prefab so one click calls PressTab only
                // once.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => PressTab(tabData.tabID));
            }

            //Tab Page
            Transform tabPage = Instantiate(tabPagePrefab, tabPageContainer).transform;
            tabPage.name = TabPageName(tabData.tabID);
            // Pages start hidden; InitialiseTabs shows the first or default one.
            tabPage.gameObject.SetActive(false);
            tabPages.Add(tabPage);

            return tabPage;
        }
        catch (Exception ex)
        {
            ShowErrorPopup("(CreateTab)", ex);
            // Callers get null on failure and must check it before using the page.
            return null;
        }
    }

    /// <summary>
    /// Hides unnecessary elements (i.e. 1 page tab) and then shows the page associated with the default tab name or first tab
    /// </summary>
    /// <param name="defaultTabName">Name of the tab to show by default</param>
    public void InitialiseTabs(string defaultTabName = "")
    {
        try
        {
            if (tabPages.Count == 0)
            {
                throw new Exception("No tab pages found. Tabs must be created before finalising.");
            }

            // Runs before ShowTabPage so a lone page is already moved to the origin when it
            // appears.
            ExpandSinglePage();
            HideEmptyTabs();

            // Strips the "Page_" prefix to get back the tab ID of the first page.
            var initialTab = string.IsNullOrEmpty(defaultTabName) ? tabPages[0].name.Replace(PAGE_NAME_PREFIX, "") : defaultTabName;
            ShowTabPage(initialTab);
        }
        catch (Exception ex)
        {
            ShowErrorPopup("(FinialiseTabs)", ex);
        }
    }

    /// <summary>
    /// Remove all tabs stored in local variables
    /// </summary>
    public void ClearTabs()
    {
        try
        {
            foreach (var tabButton in tabButtons)
            {
                if (tabButton != null) Destroy(tabButton);
            }

            foreach (var tabPage in tabPages)
            {
                if (tabPage != null) Destroy(tabPage.gameObject);
            }

            // Lists are cleared after destruction so a later CreateTab starts at index 0.
            tabButtons.Clear();
            tabPages.Clear();
            currentTabID = null;
        }
        catch (Exception ex)
        {
            ShowErrorPopup("(ClearTabs)", ex);
        }
    }

    /// <summary>
    /// Show the page for the supplied tab name
    /// </summary>
    /// <param name="tabName"></param>
    private void PressTab(string tabName)
    {
        ShowTabPage(tabName);

        OnTabPressed?.Invoke(tabName);
    }

    private void ShowTabPage(string tabName)
    {
        // Pressing the already-selected tab does nothing, which avoids a fade-out and fade-in of
        // the same page.
        if (currentTabID == tabName)
        {
            return;
        }

        //If no tab name was supplied, use the first available option
        if (string.IsNullOrEmpty(tabName))
        {
            tabName = tabPages[0].name.Replace(PAGE_NAME_PREFIX, "");
        }

        //Hide the old tab
        var currentPage = tabPages.FirstOrDefault(p => p.name == TabPageName(currentTabID));
        if (currentPage != null)
        {
            var cg = currentPage.GetComponent<CanvasGroup>();
            if (cg == null) cg = currentPage.gameObject.AddComponent<CanvasGroup>();

            // The page is deactivated only once the fade ends; input is blocked at once so it
            // cannot be clicked while fading.
            cg.DOFade(0, 0.2f).OnComplete(() => currentPage.gameObject.SetActive(false));
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }

        //Show the new tab
        Transform newPage = tabPages.FirstOrDefault(p => p.name == TabPageName(tabName));
        if (newPage != null)
        {
            newPage.gameObject.SetActive(true);
            CanvasGroup cg = newPage.GetComponent<CanvasGroup>();
            if (cg == null) cg = newPage.gameObject.AddComponent<CanvasGroup>();
            cg.DOKill();
            // Alpha is forced to 0 before fading in, so a page reused mid-fade still starts from
            // transparent.
            cg.alpha = 0;
            cg.interactable = true;
            cg.blocksRaycasts = true;
            cg.DOFade(1, 0.2f);
            SetupPagination(tabPages.IndexOf(newPage));
        }

        //Set the tab colours
        var oldTab = tabButtons.FirstOrDefault(t => t.name == TabButtonName(currentTabID));
        if (oldTab != null)
        {
            oldTab.GetComponent<Image>().color = tabUnselected;
        }

        var newTab = tabButtons.FirstOrDefault(t => t.name == TabButtonName(tabName));
        if (newTab != null)
        {
            newTab.GetComponent<Image>().color = tabSelected;
        }

        // Updated last because the lookups above still need the previous ID.
        currentTabID = tabName;
    }

    /// <summary>
    /// Hides the tab button based on whether there is no content in the tab
    /// </summary>
    private void HideEmptyTabs()
    {
        for (var i = 0; i < tabPages.Count; i++)
        {
            // Assumes each page has at least one child; GetChild(0) throws on a page with none.
            if (tabPages[i].GetChild(0).childCount == 0)
            {
                tabButtons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hide the tab and expand the page if there is only one tab supplied
    /// </summary>
    private void ExpandSinglePage()
    {
        if (tabPages.Count == 1)
        {
            tabParent.gameObject.SetActive(false);
            // With the tab bar hidden, the page moves to the origin to take the freed space.
            tabPages[0].GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Triggers the pagination feature if the tab page contains it
    /// </summary>
    /// <param name="pageHolderIndex"></param>
    private void SetupPagination(int pageHolderIndex)
    {
        if (tabPagesContainPagination == false || pagination == null)
        {
            return;
        }

        pagination.PageHolder = tabPages[pageHolderIndex];
        pagination.Setup();

        // Each tab switch returns pagination to the first item.
        pagination.GotoItem(0);
    }

    private string TabButtonName(string currentTabID)
    {
        return $"{TAB_NAME_PREFIX}{currentTabID}";
    }

    private string TabPageName(string currentTabID)
    {
        return $"{PAGE_NAME_PREFIX}{currentTabID}";
    }

    /// <summary>
    /// Handle an issue occured while trying to populate the UI
    /// </summary>
    /// <param name="logMessage">The log message attached to the error</param>
    /// <param name="ex">The exception object</param>
    private void ShowErrorPopup(string logMessage, Exception ex)
    {
        Debug.LogException(ex);
        Mibeza.Utility.Singleton<Mibeza.ErrorHandlingManager>.Instance.HandleError("E012", logMessage, null, true);
    }
}
