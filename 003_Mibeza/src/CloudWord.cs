/*
 * Shows one word with a background sprite and text colour picked by BGType. Enabled uses enabledBG
 * with black text by default, and disabled uses disabledBG with white text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mibeza;

public class CloudWord : MonoBehaviour
{
    public enum BGType
    {
        enabled,
        disabled,
    }

    [SerializeField] Sprite enabledBG;
    [SerializeField] Sprite disabledBG;

    [SerializeField] Color enabledTextCol = Color.black;
    [SerializeField] Color disabledTextCol = Color.white;

    Image imageBG;
    TextMeshProUGUI displayText;

    public void SetupWord(string word, BGType backgroundType)
    {
        // Components are looked up on every call rather than cached ahead of time, so this object
        // needs an Image and a TextMeshProUGUI on itself or a child.
        Init();

        this.displayText.text = word;
        this.imageBG.sprite = backgroundType == BGType.enabled ? enabledBG : disabledBG;
        this.displayText.color = backgroundType == BGType.enabled ? enabledTextCol : disabledTextCol;
    }

    void Init()
    {
        this.imageBG = this.GetComponent<Image>();
        this.displayText = this.GetComponentInChildren<TextMeshProUGUI>();
    }
}
