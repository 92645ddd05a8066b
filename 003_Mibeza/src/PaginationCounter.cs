/*
 * Page indicator that shows either a row of dots or an "n/total" label. Setup builds the chosen
 * style and hides the other. SetCurrentPage takes a 1-based page number and either recolours the
 * dots or rewrites the label. CleanUp removes the dots and re-enables both parents for the next
 * Setup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PaginationCounter : MonoBehaviour
{
    public enum PaginationType
    {
        Dots,
        Numbers
    }

    [SerializeField] private PaginationType paginationType;

    [SerializeField] private RectTransform counterParent;
    [SerializeField] private GameObject dotPrefab;
    [SerializeField] private Color originalColor;
    [SerializeField] private Color selectedColor;

    [SerializeField] private RectTransform numberParent;
    [SerializeField] private TMP_Text numberText;

    [SerializeField] [Header("Overall Settings")] private bool showPaginationIfOnePage;

    private int totalPages;

    public void Setup(int _totalPages)
    {
        totalPages = _totalPages;
        switch (paginationType)
        {
            case PaginationType.Dots:
                SetupDots(totalPages);
                numberParent?.gameObject.SetActive(false);
                break;
            case PaginationType.Numbers:
                SetupNumbers(totalPages);
                counterParent?.gameObject.SetActive(false);
                break;
        }
    }

    public void CleanUp()
    {
        foreach (Transform dot in counterParent)
        {
            Destroy(dot.gameObject);
        }
        // Destroy takes effect only at the end of the frame. Detaching makes childCount zero at
        // once, so a Setup in the same frame builds on an empty parent.
        counterParent.DetachChildren();

        totalPages = 0;
        counterParent.gameObject.SetActive(true);
        numberParent.gameObject.SetActive(true);
    }

    private void SetupNumbers(int totalPages)
    {
        // With a single page and showPaginationIfOnePage off, nothing is built, though
        // SetCurrentPageNumbers still writes the label later.
        if (!showPaginationIfOnePage && totalPages <= 1) return;

        numberText.text = $"1/{totalPages}";
    }

    private void SetupDots(int totalPages)
    {
        if (!showPaginationIfOnePage && totalPages <= 1) return;

        for (var i = 0; i < totalPages; i++)
        {
            Instantiate(dotPrefab, counterParent);
        }
    }

    public void SetCurrentPage(int currentPage)
    {
        switch (paginationType)
        {
            case PaginationType.Dots:
                SetCurrentPageDots(currentPage);
                break;
            case PaginationType.Numbers:
                SetCurrentPageNumbers(currentPage);
                break;
        }
    }

    private void SetCurrentPageNumbers(int currentPage)
    {
        numberText.text = $"{currentPage}/{totalPages}";
    }

    private void SetCurrentPageDots(int currentPage)
    {
        // Returns early when no dots were built, such as a single page with the one-page option
        // off.
        if (counterParent.childCount == 0) return;

        for (var i = 0; i < counterParent.childCount; i++)
        {
            counterParent.GetChild(i).GetComponent<Image>().color = originalColor;
        }

        // Pages are 1-based: with four dots, page 2 colours child index 1 and resets the rest to
        // originalColor.
        counterParent.GetChild(currentPage - 1).GetComponent<Image>().color = selectedColor;
    }
}
