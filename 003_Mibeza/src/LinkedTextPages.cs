using System.Collections;
using System.Collections.Generic;
using Mibeza;
using TMPro;
using UnityEngine;

/// <summary>
/// Hides pages whose text columns got no overflow text, then builds pagination from the rest.
/// </summary>
public class LinkedTextPages : MonoBehaviour
{
    [Header("Main panel objects")]
    [SerializeField]
    private TextMeshProUGUI primaryText;
    [SerializeField]
    private Pagination pagination;
    [SerializeField]
    private Transform unusedPagesHolder;

    [System.Serializable]
    public class PageWithColumns
    {
        public GameObject pageObject;
        public List<TextMeshProUGUI> textColumns;
    }

    [SerializeField]
    private List<PageWithColumns> pages = new List<PageWithColumns>();

    public void SetupTextPagination()
    {
        StartCoroutine(DelayedTextPagesSetup());
    }

    private IEnumerator DelayedTextPagesSetup()
    {
        // delay by a frame to ensure TextMesh GameObjects are active so they can be altered
        yield return null;

        // The primary text is meshed first so the linked columns receive their overflow before
        // being measured.
        primaryText.ForceMeshUpdate();

        foreach (var item in pages)
        {
            // assume the page is empty until a column has text content
            bool pageHasContent = false;
            foreach (var column in item.textColumns)
            {
                if (column == null) continue;

                // Forces layout now so characterCount reflects this frame's text.
                column.ForceMeshUpdate();
                // One non-empty column is enough to keep the page.
                if (column.textInfo.characterCount > 0)
                {
                    pageHasContent = true;
                    break;
                }
            }

            // if the page is empty repackage the columns to leave the main textbox
            if (!pageHasContent)
            {
                // Moving empty pages out of the page container keeps pagination from counting
                // them.
                item.pageObject.SetActive(false);
                item.pageObject.transform.SetParent(unusedPagesHolder);
            }
        }

        // The holder is hidden as a whole so parked pages stay invisible.
        unusedPagesHolder.gameObject.SetActive(false);

        // Must run after the empty pages are removed, so it sees only pages with content.
        pagination.Setup();
    }
}
