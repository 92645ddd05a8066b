/*
 * Pages through the children of pageHolder in one of two modes. With pageTurning, each child is a
 * page: only the current and previous pages are activated, next and previous slide and fade pages
 * by one page width, and delimiter markers highlight the current page. With useColumnScrolling,
 * all children stay active and the holder itself slides so that a window of maxGroupSizePerPage
 * items is in view. Setup must run first, because it measures the slide distance and spacing that
 * every later move uses. The next and previous buttons are shown or hidden after each change.
 */
using System;
using Mibeza.Audio;
using Mibeza.UI;
using Mibeza.Utility;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Task = System.Threading.Tasks.Task;
using Mibeza;

public class Pagination : MonoBehaviour
{

    /// <summary>
    /// Raised when a page-turn slide finishes, from the tween's OnComplete.
    /// </summary>
    public delegate void OnPageAppear();
    public event OnPageAppear onPageAppear;

    [FormerlySerializedAs("pageParent")] [SerializeField] private Transform pageHolder;
    [SerializeField] private Button nextButton;
    [SerializeField] private Button previousButton;
    [SerializeField] private bool fadeInPage = false;

    [Space(10)]
    [Header("Page changing type")]
    [SerializeField] private bool useColumnScrolling;
    [SerializeField] private bool pageTurning;

#region Delimiters
    [FormerlySerializedAs("useDelimiter")]
    [SerializeField] private bool useDelimiter;

    [FormerlySerializedAs("pageCounter")]
    [SerializeField] private Transform delimiterHolder;

    [SerializeField] private GameObject delimiterParentPrefab;

    [SerializeField]
    [FormerlySerializedAs("counterPrefab")]
    private GameObject delimiterPrefab;
    
    [SerializeField]
    [FormerlySerializedAs("defaultCounterColor")]
    private Color delimiterNormalColor = new Color(1, 1, 1, 0.25f);

    [SerializeField]
    [FormerlySerializedAs("currentCounterColor")]
    private Color delimiterHighlightColor;

    [FormerlySerializedAs("useNumbers")]
    [SerializeField] private bool delimiterNumbers;
    private GameObject currentDelimitersHolder;
#endregion
    
    private float slideTime = 0.1f;

    /// <summary>
    /// Page that was showing before the last turn; it is kept active alongside currentPage so both
    /// can animate.
    /// </summary>
    private int previousPage = 0;
    private int currentPage = 0;

    /// <summary>
    /// Distance one step moves: a page's width when page turning, or an item's (or grid cell's)
    /// width when column scrolling.
    /// </summary>
    private float parentWidthScroll;
    /// <summary>
    /// First visible column in column scrolling; Setup resets it to 0 and every move clamps it
    /// between 0 and childCount - maxGroupSizePerPage.
    /// </summary>
    private int visibleGroupStartIndex = 0;
    /// <summary>
    /// Gap between items, taken from the holder's layout group and added to parentWidthScroll for
    /// each scroll step.
    /// </summary>
    private float pageHolderSpacing = 0;

    [Tooltip("How many items are there per visible page?")]
    public int maxGroupSizePerPage;

    [Tooltip("How many items are there per column?")]
    public int columnItemCount = 1;
    
    public int numRows = 1;

    public Transform PageHolder
    {
        set => pageHolder = value;
    }

    public bool PageTurning => pageTurning;
    public bool UseColumnScrolling => useColumnScrolling;
    
    
    /// <summary>
    /// False when pageHolder has no children; Setup then skips layout and delimiters, and the
    /// buttons are hidden.
    /// </summary>
    private bool HasPages => pageHolder.childCount > 0;

    /// <summary>
    /// The current page this UI is set to.
    /// </summary>
    public int CurrentPage => currentPage;

    /// <summary>
    /// Resets to the first page or column and measures sizes from the first child; call it before
    /// any navigation, since every move relies on the measured width.
    /// </summary>
    public void Setup()
    {
        if (HasPages)
        {
            if (pageTurning)
            {
                currentPage = 0;
                previousPage = 0;
                gameObject.SetActive(pageHolder.childCount >= 1);

                Transform page = pageHolder.GetChild(currentPage);
                // The first page's width becomes the slide distance for every later turn.
                parentWidthScroll = page.GetComponent<RectTransform>().rect.width;
                page.GetComponent<CanvasGroup>().alpha = 1.0f;
                page.gameObject.SetActive(true);

                CreateDelimiters();
            }
            else if (useColumnScrolling)
            {
                visibleGroupStartIndex = 0;
                parentWidthScroll = pageHolder.GetChild(0).GetComponent<RectTransform>().rect.width;
                if (pageHolder.GetComponent<HorizontalLayoutGroup>() != null)
                {
                    pageHolderSpacing = pageHolder.GetComponent<HorizontalLayoutGroup>().spacing;
                }
                else if (pageHolder.GetComponent<GridLayoutGroup>() != null)
                {
                    // For a grid, the cell width and the horizontal spacing replace the first
                    // child's measured width.
                    pageHolderSpacing = pageHolder.GetComponent<GridLayoutGroup>().spacing.x;
                    parentWidthScroll = pageHolder.GetComponent<GridLayoutGroup>().cellSize.x;
                }
            }

            UpdatePagesVisibility();
        }

        SetPaginationButtonStates();
        
        // The delimiter row is hidden when there is one page or none.
        if(delimiterHolder)
            delimiterHolder.gameObject.SetActive(pageHolder.childCount > 1);
    }

    /// <summary>
    /// moveFrom is where the current page is placed before its slide-in tween starts; the default
    /// leaves it at the origin.
    /// </summary>
    private void UpdatePagesVisibility(Vector3 moveFrom = default)
    {
        if (pageTurning)
        {
            for (int i = 0; i < pageHolder.childCount; i++)
            {
                // Only the current and previous pages stay active; right after Setup both are 0,
                // so exactly one page shows.
                pageHolder.GetChild(i).gameObject.SetActive(i == currentPage || i == previousPage);
            }

            pageHolder.GetChild(currentPage).GetComponent<RectTransform>().anchoredPosition = moveFrom;
            UpdateDelimiters();
        }
        else if (useColumnScrolling)
        {
            for (int i = 0; i < pageHolder.childCount; i++)
            {
                pageHolder.GetChild(i).gameObject.SetActive(true);
                
                // Example: with numRows 2, maxGroupSizePerPage 6 and visibleGroupStartIndex 2,
                // items 4 through 9 are in view and keep their BSButtons enabled.
                int firstVisibleItemIndex = visibleGroupStartIndex * numRows;
                bool isCurrentVisibleItem = i >= firstVisibleItemIndex && i < (firstVisibleItemIndex + maxGroupSizePerPage);

                // Every item stays active for layout; only the BSButton components outside the
                // window are disabled.
                foreach (var child in pageHolder.GetChild(i).GetComponentsInChildren<BSButton>())
                {
                    child.enabled = isCurrentVisibleItem;
                }
            }
        }
    }

    /// <summary>
    /// Jumps without animation. In page-turning mode index is a page; otherwise it is a column
    /// start, clamped so that a full window stays in view.
    /// </summary>
    public void GotoItem(int index)
    {
        if (pageTurning)
        {
            currentPage = index;
            
            UpdatePagesVisibility();

            // Hiding previousPage before showing currentPage keeps the target visible even when
            // both indices are equal.
            pageHolder.GetChild(previousPage).GetComponent<CanvasGroup>().alpha = 0;
            pageHolder.GetChild(previousPage).gameObject.SetActive(false);
            
            pageHolder.GetChild(currentPage).gameObject.SetActive(true);
            pageHolder.GetChild(currentPage).GetComponent<CanvasGroup>().alpha = 1;
            pageHolder.GetChild(currentPage).GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        }
        else
        {
            visibleGroupStartIndex = Mathf.Clamp(index, 0, pageHolder.childCount - maxGroupSizePerPage);
            UpdatePagesVisibility();
            // Example: visibleGroupStartIndex 3, item width 100 and spacing 10 put the holder at x
            // = -330, keeping its y.
            pageHolder.GetComponent<RectTransform>().anchoredPosition  = new Vector2(-(visibleGroupStartIndex * (parentWidthScroll + pageHolderSpacing)), pageHolder.GetComponent<RectTransform>().anchoredPosition.y);
        }

        SetPaginationButtonStates();
    }

    public void Press_NextButton()
    {
        if (pageTurning)
        {
            //Check if last page
            if (currentPage == pageHolder.childCount)
                return;

            TurnPageRight();
        }
        else if (useColumnScrolling)
        {
            ScrollRight();
        }

        // Colliders are rebuilt after each move so that curved-UI hit areas follow the shifted
        // buttons.
        RedrawCurvedColliders();
    }

    public void Press_PreviousButton()
    {
        if (pageTurning)
        {

            if (currentPage == 0)
                return;

            TurnPageLeft();
        }
        else if (useColumnScrolling)
        {
            ScrollLeft();
        }

        RedrawCurvedColliders();
    }

    private void ScrollLeft()
    {
        visibleGroupStartIndex -= columnItemCount;
        visibleGroupStartIndex = Mathf.Clamp(visibleGroupStartIndex, 0, pageHolder.childCount - maxGroupSizePerPage);
        
        SetPaginationButtonStates();
        AudioController.Instance.PlayUI(UISounds.Move);

        UpdatePagesVisibility();
        // The slide is relative to the holder's current position and covers one item width plus
        // spacing per press.
        pageHolder.GetComponent<RectTransform>().DOAnchorPos(new Vector2(pageHolder.GetComponent<RectTransform>().anchoredPosition.x + parentWidthScroll + pageHolderSpacing, pageHolder.GetComponent<RectTransform>().anchoredPosition.y), slideTime);
    }

    private void ScrollRight()
    {
        visibleGroupStartIndex += columnItemCount;
        // The clamp keeps the last window full: with 10 items and maxGroupSizePerPage 4, the start
        // never exceeds 6.
        visibleGroupStartIndex = Mathf.Clamp(visibleGroupStartIndex, 0, pageHolder.childCount - maxGroupSizePerPage);
        
        SetPaginationButtonStates();
        AudioController.Instance.PlayUI(UISounds.Move);

        UpdatePagesVisibility();
        pageHolder.GetComponent<RectTransform>().DOAnchorPos(new Vector2(pageHolder.GetComponent<RectTransform>().anchoredPosition.x - parentWidthScroll - pageHolderSpacing, pageHolder.GetComponent<RectTransform>().anchoredPosition.y), slideTime);
    }

    private void TurnPageRight()
    {
        // previousPage is recorded before incrementing so both pages can be animated together.
        previousPage = currentPage;
        currentPage++;
        SetPaginationButtonStates();

        // The new page is placed one page width to the right and slides to 0, while the old one
        // slides to -width and fades out.
        UpdatePagesVisibility(new Vector3(parentWidthScroll, 0, 0));
        AudioController.Instance.PlayUI(UISounds.Move);

        pageHolder.GetChild(previousPage).GetComponent<CanvasGroup>().DOFade(0, slideTime).From(1);
        pageHolder.GetChild(previousPage).GetComponent<RectTransform>().DOAnchorPosX(-parentWidthScroll, slideTime).From(new Vector3(0,0,0));

        // This evaluates to false after a turn, so the old page's GameObject is deactivated right
        // after its tweens are started.
        pageHolder.GetChild(previousPage).gameObject.SetActive(currentPage == previousPage);
        pageHolder.GetChild(currentPage).GetComponent<CanvasGroup>().DOFade(1, slideTime).From(0);
        
        // onPageAppear is raised once the incoming page's slide to x = 0 completes.
        pageHolder.GetChild(currentPage).GetComponent<RectTransform>().DOAnchorPosX(0, slideTime)
            .From(new Vector3(parentWidthScroll, 0, 0)).OnComplete(() => onPageAppear?.Invoke());
    }

    private void TurnPageLeft()
    {
        previousPage = currentPage;
        currentPage--;
        SetPaginationButtonStates();

        AudioController.Instance.PlayUI(UISounds.Move);

        // This mirrors TurnPageRight: the new page enters from the left and the old one leaves to
        // the right.
        UpdatePagesVisibility(new Vector3(-parentWidthScroll, 0, 0));
        pageHolder.GetChild(previousPage).GetComponent<CanvasGroup>().DOFade(0, slideTime).From(1);
        pageHolder.GetChild(previousPage).GetComponent<RectTransform>().DOAnchorPosX(parentWidthScroll, slideTime).From(new Vector3(0,0,0));
        pageHolder.GetChild(previousPage).gameObject.SetActive(currentPage == previousPage);
        
        pageHolder.GetChild(currentPage).GetComponent<CanvasGroup>().DOFade(1, slideTime).From(0);
        
        pageHolder.GetChild(currentPage).GetComponent<RectTransform>().DOAnchorPosX(0, slideTime)
            .From(new Vector3(-parentWidthScroll, 0, 0)).OnComplete(() => onPageAppear?.Invoke());
    }

    /// <summary>
    /// Next shows unless on the last page or window, previous shows unless at the start, and both
    /// hide when there are no pages.
    /// </summary>
    private void SetPaginationButtonStates()
    {
        try
        {
            if(pageHolder.childCount > 0)
            {
                if(pageTurning)
                {
                    nextButton.gameObject.SetActive(!((currentPage + 1) == pageHolder.childCount));
                    previousButton.gameObject.SetActive(currentPage != 0);
                }
                else if(useColumnScrolling)
                {
                    // Example: with 10 items and a window of 4, next hides once
                    // visibleGroupStartIndex reaches 6.
                    nextButton.gameObject.SetActive(visibleGroupStartIndex < pageHolder.childCount - maxGroupSizePerPage);
                    previousButton.gameObject.SetActive(visibleGroupStartIndex > 0);
                }
            }
            else
            {
                nextButton.gameObject.SetActive(false);
                previousButton.gameObject.SetActive(false);
            }
          
        } catch (Exception e)
        {
            // Any exception here is logged with the current scenario, graph and step instead of
            // being thrown.
            Debug.LogError(
                $"{e}, Current module: {Singleton<ScenarioManager>.Instance.CurrentScenario.ID}, current graph: {Singleton<StepSequencer>.Instance.currentGraph.name}, current step: {Singleton<StepSequencer>.Instance.CurrentStep.name}");
        }
    }


    private void UpdateDelimiters()
    {
        // Skipped when delimiters are off, when there is a single page, or before CreateDelimiters
        // has built the holder.
        if (!useDelimiter || pageHolder.childCount <= 1 || !currentDelimitersHolder)
            return;

        for (int i = 0; i < currentDelimitersHolder.transform.childCount; i++)
        {
            Transform counter = currentDelimitersHolder.transform.GetChild(i);

            // The marker at currentPage's index gets the highlight color; all others get the
            // normal color.
            counter.GetComponent<Image>().color = (i == currentPage) ? delimiterHighlightColor : delimiterNormalColor;
        }
    }

    /// <summary>
    /// This is async void, so callers cannot await it; the delimiters appear on a later frame than
    /// the call.
    /// </summary>
    public async void CreateDelimiters()
    {
        if (!useDelimiter && pageHolder.childCount > 1)
            return;

        RemoveDelimiters();
        //If the GridLayout hasn't been created yet, a null ref will crash the next function 
        //so let's wait a frame
        int frame = Time.frameCount;
        // Yields until Time.frameCount changes, so the instantiation below runs on a later frame.
        while (frame == Time.frameCount)
        {
            await Task.Yield();
        }
        
        currentDelimitersHolder = Instantiate(delimiterParentPrefab, delimiterHolder);
        
        // One marker is created per child page, labeled 1, 2, 3 and so on when delimiterNumbers is
        // set.
        for (int i = 0; i < pageHolder.childCount; i++)
        {
            GameObject delimiter = Instantiate(delimiterPrefab, currentDelimitersHolder.transform);
            if (delimiterNumbers)
                TextUtils.SetText(delimiter, "Text", (i + 1).ToString());
        }

        UpdateDelimiters();
    }

    public void RemoveDelimiters()
    {
        if (!useDelimiter)
            return;

        // Destroys every child of delimiterHolder, including the instantiated delimiter parent.
        Scenegraph.DestroyChildren(delimiterHolder);
    }

    /// <summary>
    /// Starts the CreateMeshCollider coroutine on this component for each active BSButton under
    /// pageHolder; those coroutines stop if this object is disabled.
    /// </summary>
    private void RedrawCurvedColliders()
    {
        if (!AppSettings.Features.VR)
        {
            //Only works for the curvedui on VR
            return;
        }

        foreach (var bsButton in pageHolder.GetComponentsInChildren<BSButton>())
        {
            StartCoroutine(bsButton.CreateMeshCollider());
        }
    }

    void OnDisable()
    {
        
    }
}
