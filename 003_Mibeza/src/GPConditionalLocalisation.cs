using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Mibeza;
using Sirenix.Utilities;

/// <summary>
/// This script is used for conditionaly changing the text through state references. See StepDose_9_FirstAid
/// to get a base idea on how this borke together. This scriptcan be used for any GenericPopup
/// How it works is the text in a text field will automatically replace the state with the localised value
/// that corrilates with the ser state value.
/// </summary>
public class GPConditionalLocalisation : MonoBehaviour
{
    [System.Serializable]
    public class ConditionalLocalisationData
    {
        public string state;
        public string value;
        public TextMeshProUGUI textFieldTarget;
    }

    public List<ConditionalLocalisationData> conditionalLocalisations = new List<ConditionalLocalisationData>();

    GenericPopupSequence gpSequence;
    GPTextHandler GPTextHandler;

    private void Awake()
    {
        gpSequence = GetComponentInParent<GenericPopupSequence>();
        GPTextHandler = GetComponent<GPTextHandler>();
        GPTextHandler.OnLocalisationComplete += ApplyConditionalLocalisation;
    }

    /// <summary>
    /// Replaces each state name in its target text with localised text when the stored state equals
    /// the given value, and with an empty string otherwise.
    /// </summary>
    public void ApplyConditionalLocalisation()
    {
        foreach (ConditionalLocalisationData cl in conditionalLocalisations)
        {
            string txt = "";

            var stateText = ScenarioManager.Instance.currentSession.GetState(cl.state);

            // A missing or blank state gives an empty replacement.
            if (!stateText.IsNullOrWhitespace())
            {
                if (stateText == cl.value)
                {
                    // The localisation key is the popup's localisation ID plus "/" plus the state
                    // name.
                    txt = Localisation.GetText(gpSequence.localisationID + "/" + cl.state, true);
                }
            }

            var originalText = cl.textFieldTarget.text;
            // The state name must appear in the text as written, and every occurrence is replaced.
            cl.textFieldTarget.text = originalText.Replace(cl.state, txt);
        }
    }

    void OnDestroy()
    {
        GPTextHandler.OnLocalisationComplete -= ApplyConditionalLocalisation;
    }
}
