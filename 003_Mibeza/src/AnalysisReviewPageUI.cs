/*
 * Holds one review page. SetupPage records the page's ID and localisation key and sets the title,
 * and UpdateGridLayout sizes the grid by the number of buttons under buttonsHolder.
 */
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using TMPro;

public class AnalysisReviewPageUI : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] GridLayoutGroup gridLayout;
    public Transform buttonsHolder;

    public string ID;
    public string localisationID;

    int panelCount;

    public void SetupPage(string ID, string localisationID)
    {

        this.ID = ID;
        this.localisationID = localisationID;

        title.text = Localisation.GetText(localisationID);
    }

    public void UpdateGridLayout()
    {
        // set the number of columns for the grid, depending on how many we have in there
        panelCount = buttonsHolder.childCount;
        // Two or four buttons get two columns (one row of two, or two by two). Any other count
        // gets three, so five buttons lay out as three then two.
        if (panelCount == 2 || panelCount == 4)
        {
            gridLayout.constraintCount = 2;
        }
        else
        {
            gridLayout.constraintCount = 3;
        }
    }
}
