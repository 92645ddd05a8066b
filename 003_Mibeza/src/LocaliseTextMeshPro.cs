/*
 * Each time the object is enabled, fills its TextMeshProUGUI with the localised text for the
 * configured ID. When flagged as button text, it also passes that text to UIInput.UpdateSpeechKey
 * for the nearest parent Button, and skips this step if there is none.
 */
using Mibeza;
using Mibeza.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LocaliseTextMeshPro : MonoBehaviour
{
    [SerializeField]
    private string localisationID;
    [SerializeField]
    private bool allowEmpty;
    [SerializeField]
    private bool isButtonText;

    private void OnEnable()
    {
        string text = Localisation.GetText(localisationID, allowEmpty);
        GetComponent<TextMeshProUGUI>().text = text;

        if (isButtonText)
        {
            Button b = GetComponentInParent<Button>();

            if (b != null)
            {
                Mibeza.Utility.UIInput.UpdateSpeechKey(b, text);
            }
        }
    }
}
