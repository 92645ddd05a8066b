/*
 * Turns a pagination into a dialog choice. Awake finds the Pagination and the DialogUI (searching
 * parents if unset) and runs Setup; OnSelection reports the current page, or a given index, to
 * ButtonClicked.
 */
using Mibeza.UI;
using UnityEngine;

public class PaginationContextualDialogSelection : MonoBehaviour
{
    public DialogUI parentDialog;

    private Pagination pagination;
    private void Awake()
    {
        pagination = GetComponent<Pagination>();
        if (!parentDialog)
            parentDialog = GetComponentInParent<DialogUI>();

        pagination.Setup();
    }

    public void OnSelection()
    {
        parentDialog.ButtonClicked(pagination.CurrentPage);
    }
    
    public void OnSelection(int selected)
    {
        parentDialog.ButtonClicked(selected);
    }
}
