using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using static DearVRScripts.DearVR_PulsaiObjectPlacement;
using Mibeza;
using Sirenix.OdinInspector;

public class SlideDescription_BarGauges : ScreenReaderSlideDescriptionOverride
{
    private ScreenReaderManager screenReaderManager;
    [SerializeField]
    private List<GameObject> readerOrder = new List<GameObject>();
    private List<string> texts = new List<string>();

    private const string VALUE_ILOC_ID = "value";
    private const string PERCENT_ILOC_ID = "percent";
    
    /// <summary>
    /// Reads readerOrder from top to bottom: text elements as written, image elements as "value N
    /// percent" from the fill amount.
    /// </summary>
    public override async void PlaySlideDescription(string slideID)
    {
        screenReaderManager = FindObjectOfType<ScreenReaderManager>();

        texts = new List<string>();

        // Check if the ScreenReaderManager is null
        if (screenReaderManager == null)
        {
            return;
        }

        string valueText = I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + VALUE_ILOC_ID);
        string percentText = I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + PERCENT_ILOC_ID);

        foreach (GameObject element in readerOrder)
        {
            TextMeshProUGUI textComponent = element.GetComponent<TextMeshProUGUI>();
            if (textComponent)
            {
                texts.Add(textComponent.text);
            }
            else
            { 
                Image imageComponent = element.GetComponent<Image>();
                if (imageComponent)
                {
                    texts.Add(valueText);
                    // Truncates rather than rounds, e.g. a fill of 0.456 is read as 45.
                    texts.Add(((int) (imageComponent.fillAmount * 100)).ToString());
                    texts.Add(percentText);
                }
            }

        }


        // Parts are awaited in order so clips queue in reading order. Only the first part clears
        // the queue, since later parts must add to it.
        for (int i = 0; i < texts.Count; i++)
        {
            string id = "";
            ScreenReaderBank bank = null;

            // Check the string to be read is not null or empty, if it is continue
            if (!string.IsNullOrEmpty(texts[i]))
            {

                // Find the matching id for the text if any of the available audio libraries has it, if not, it is empty, if so, it will return the audio clip id
                ScreenReaderHelpers.FindAudioClipIDByText(texts[i], out id, out bank);

                // Because it is a single string, we start the content clearinghouse in the first iteration of the loop
                if (string.IsNullOrEmpty(id))
                {
                    // The part index is the generated clip ID, giving each synthesized part its
                    // own file in the cache root.
                    await screenReaderManager.RequestAudioClipGenerateAndPlay(bank, i.ToString(), texts[i], LocalizationManager.CurrentLanguageCode, i == 0);
                }
                else
                {
                    await screenReaderManager.RequestAudioClipPlay(bank, id, LocalizationManager.CurrentLanguageCode, i == 0);
                }
            }
        }
    }
}
