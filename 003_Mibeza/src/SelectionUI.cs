/*
 * Builds a paged list of mutually exclusive toggles, from option strings or from title and
 * description pairs, and reports which one is picked. Populate removes the previous pages, creates
 * ceil(count / maxPerPage) page objects under holder and places toggle i on page i / maxPerPage.
 * It then sets up pagination and refreshes the curved UI. Each toggle's listener plays its on or
 * off animation and switches every other toggle off. Update keeps the confirm button interactable
 * only while some toggle is on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.UI;

public class SelectionUI : MonoBehaviour
{
    [SerializeField]
    private GameObject togglePrefab;

    [SerializeField]
    private GameObject pagePrefab;

    [SerializeField]
    private Transform holder;

    [SerializeField]
    private int maxPerPage;

    [SerializeField]
    private Pagination pagination;

    [SerializeField]
    private Button selectConfirmButton;

    private const string TOGGLE_ON = "toggleOn";
    private const string TOGGLE_OFF = "toggleOff";
    private const string TOGGLE_ON_CHECK = "isOn";

    private List<Toggle> toggles;

    public void Populate(string[] options)
    {
        // With nothing to show, the confirm button is disabled and the whole selector is hidden.
        if (options == null || options.Length == 0)
        {
            selectConfirmButton.interactable = false;
            gameObject.SetActive(false);
            return;
        }

        // For 10 options and 4 per page this makes ceil(2.5) = 3 pages, and option 9 lands on page
        // 9 / 4 = 2.
        var pages = Mathf.CeilToInt((float)options.Length / maxPerPage);

        ClearPages();
        var generatedPages = new List<GameObject>();
        for(var i = 0; i < pages; i++)
        {
            var go = Instantiate(pagePrefab, holder);
            generatedPages.Add(go);
        }

        toggles = new List<Toggle>();
        for (int i = 0; i < options.Length; i++)
        {
            Toggle toggle = Instantiate(togglePrefab, generatedPages[i / maxPerPage].transform).GetComponent<Toggle>();
            toggle.GetComponentInChildren<TextMeshProUGUI>().text = options[i];
            toggle.onValueChanged.AddListener((x) =>
            {
                TriggerToggle(toggle);

                // Only a toggle that turns on clears the others. Each toggle switched off raises
                // its own listener, which updates its animation but does not loop again because
                // that toggle is now off.
                if (toggle.isOn)
                {
                    foreach (var otherToggle in toggles)
                    {
                        if (otherToggle != toggle)
                        {
                            otherToggle.isOn = false;
                        }
                    }
                }
            });

            toggles.Add(toggle);
        }

        pagination.Setup();
        pagination.onPageAppear += UpdateToggles;

        GetComponentInParent<PositionForUser>().ReInitiatedCurvedUI();
    }

    public void Populate(string[] titles, string[] descriptions)
    {
        // Titles and descriptions must both be non-empty and of equal length, because they are
        // paired by index.
        if (titles == null || titles.Length == 0 || descriptions == null || descriptions.Length == 0 || titles.Length != descriptions.Length)
        {
            selectConfirmButton.interactable = false;
            gameObject.SetActive(false);
            return;
        }

        var pages = Mathf.CeilToInt((float)titles.Length / maxPerPage);

        ClearPages();
        var generatedPages = new List<GameObject>();
        for (var i = 0; i < pages; i++)
        {
            var go = Instantiate(pagePrefab, holder);
            generatedPages.Add(go);
        }

        toggles = new List<Toggle>();
        for (int i = 0; i < titles.Length; i++)
        {
            Toggle toggle = Instantiate(togglePrefab, generatedPages[i / maxPerPage].transform).GetComponent<Toggle>();

            var title = toggle.transform.Find("Title").GetComponent<TextMeshProUGUI>();
            if (title)
            {
                title.text = titles[i];
            }
            var description = toggle.transform.Find("Description").GetComponent<TextMeshProUGUI>();
            if (description)
            {
                description.text = descriptions[i];
            }

            toggle.onValueChanged.AddListener((x) =>
            {
                TriggerToggle(toggle);

                if (toggle.isOn)
                {
                    foreach (var otherToggle in toggles)
                    {
                        if (otherToggle != toggle)
                        {
                            otherToggle.isOn = false;
                        }
                    }
                }
            });

            toggles.Add(toggle);
        }

        pagination.Setup();
        pagination.onPageAppear += UpdateToggles;

        GetComponentInParent<PositionForUser>().ReInitiatedCurvedUI();
    }

    private void ClearPages()
    {
        if (toggles == null) return;
        foreach (var toggle in toggles)
        {
            if (toggle == null) continue;
            var page = toggle.transform.parent;
            // Pages are found through each toggle's parent and are removed only if they still sit
            // under holder. Detaching them first takes them out of holder at once, since Destroy
            // is deferred.
            if (page != null && page.parent == holder)
            {
                page.SetParent(null);
                Destroy(page.gameObject);
            }
        }
        toggles = null;
    }

    private void UpdateToggles()
    {
        foreach (var toggle in toggles)
        {
            UpdateToggleAnimation(toggle);
        }
    }

    private void TriggerToggle(Toggle toggle)
    {
        UpdateToggleAnimation(toggle);
    }

    private void UpdateToggleAnimation(Toggle toggle)
    {
        var animator = toggle.GetComponent<Animator>();
        if (animator != null)
        {
            // The trigger is skipped when the animator's isOn already matches, so an unchanged
            // toggle does not replay its animation when a page appears.
            if (animator.GetBool(TOGGLE_ON_CHECK) == toggle.isOn) return;

            animator.SetTrigger(toggle.isOn ? TOGGLE_ON : TOGGLE_OFF);
            animator.SetBool(TOGGLE_ON_CHECK, toggle.isOn);
        }
    }

    private void OnDestroy()
    {
        pagination.onPageAppear -= UpdateToggles;
    }

    private void Update()
    {
        if (selectConfirmButton)
        {
            // This is polled each frame so the button follows selection changes made through any
            // toggle.
            selectConfirmButton.interactable = GetSelected() != -1;
        }
    }

    public int GetSelected()
    {
        if(toggles != null && toggles.Count > 0)
        {
            for(var i = 0; i < toggles.Count; ++i)
            {
                if (toggles[i].isOn)
                {
                    // Returns the index, in Populate's input order and across all pages, of the
                    // first toggle that is on. Returns -1 if none is on or the list has not been
                    // populated.
                    return i;
                }
            }
        }

        return -1;
    }
}
