/*
 * Holds the title and description text fields and the button of one slide's UI.
 */
using TMPro;

public class SlideUI : UnityEngine.MonoBehaviour
{
    #region Public

    public TextMeshProUGUI slideTitle;
    public TextMeshProUGUI slideDescription;
    public UnityEngine.UI.Button button;

    #endregion
}
