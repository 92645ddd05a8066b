/*
 * Fills a popup's text fields from localisation when the parent GenericPopupSequence starts. Each
 * field's key is a base id, then "/", then the field's suffix. The base is the sequence's
 * localisationID, or an override from specificTranslationsID when component-specific translation
 * is on, with "/vr" appended in VR when the text is device specific. Mustache placeholders in each
 * translation are filled from the current session's states before display. After that, paginated
 * fields are set up, OnLocalisationComplete fires and a delayed coroutine checks line counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mibeza;
using TMPro;
using UnityEngine.UI;


public class GPTextHandler : MonoBehaviour
{
    [Serializable]
    public class TextFieldClass
    {
        public string translationSuffix;
        public TextMeshProUGUI textField;
        public GameObject textObject;
    }
    public event Action OnLocalisationComplete;
    public List<TextFieldClass> textFields = new List<TextFieldClass>();
    private List<(string id, string specificSuffix)> componentSpecificTranslationsID = new List<(string, string)>();
    private Mibeza.GenericPopupSequence mainSequence;
    [SerializeField]
    private List<LinkedTextPages> paginatedTextFields;

    void Start()
    {
        mainSequence = GetComponentInParent<Mibeza.GenericPopupSequence>();
        Init();
    }

    public void Init()
    {
        if (mainSequence.textComponentSpecificTranslation)
        {
            foreach (var translation in mainSequence.specificTranslationsID)
            {
                // Entries are split at the first colon into a field suffix and a base id, so each
                // entry must contain a colon; without one, IndexOf returns -1 and Substring
                // throws.
                var firstColonIndex = translation.IndexOf(":");

                var field = translation.Substring(0, firstColonIndex);
                var id = translation.Substring(firstColonIndex + 1);

                componentSpecificTranslationsID.Add((field, id));
            }
        }

        foreach (var field in textFields)
        {
            string translationID;
            if(componentSpecificTranslationsID != null && componentSpecificTranslationsID.Any(t => t.id == field.translationSuffix))
            {
                translationID = DefineTranslationID(field.translationSuffix) + "/" + field.translationSuffix;
            }
            else
            {
                translationID = DefineTranslationID() + "/" + field.translationSuffix;
            }

            string translation = Localisation.GetText(translationID);
            // The field's object is hidden when the raw translation is null or empty; this check
            // happens before placeholder replacement.
            if(field.textObject != null)
                field.textObject.SetActive(!string.IsNullOrEmpty(translation));

            translation = Mibeza.Utility.Mustache.Replace(translation, ScenarioManager.Instance.currentSession?.GetStates() ?? new Dictionary<string, string>());
            
            field.textField.SetText(translation);
        }

        foreach (var textField in paginatedTextFields)
        {
            textField.SetupTextPagination();
        }
        
        OnLocalisationComplete?.Invoke();
        StartCoroutine(RefreshFieldsCR());
    }

    private string DefineTranslationID(string specificComponent = "")
    {
        string translationID = mainSequence.localisationID;

        if (!string.IsNullOrEmpty(specificComponent))
        {
            // Example: the entry "title:intro_alt" makes the field with suffix "title" use the key
            // "intro_alt/title", or "intro_alt/vr/title" in VR when deviceSpecificText is on.
            translationID = componentSpecificTranslationsID.Find(t => t.id == specificComponent).specificSuffix;
        }

        if (!mainSequence.deviceSpecificText)
        {
            return translationID;
        }

        translationID += AppSettings.Features.VR ? "/vr" : "";

        return translationID;
    }

    private IEnumerator RefreshFieldsCR()
    {
        // Waits 0.2 seconds before forcing a mesh update, so lineCount reflects the text that was
        // set. Outside VR, a field with more than 13 lines gets a preferred height of 300.
        yield return new WaitForSeconds(0.2f);
        foreach (var field in textFields)
        {
            field.textField.ForceMeshUpdate(false, true);

            if (!AppSettings.Features.VR)
            {
                if (field.textField.textInfo.lineCount > 13)
                {
                    var textElement = field.textField.GetComponent<LayoutElement>();
                    if (textElement != null)
                    {
                        textElement.preferredHeight = 300;
                    }
                }
            }
        }
    }
}
