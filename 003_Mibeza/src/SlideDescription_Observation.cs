/*
 * Narrates an observation slide. Elements in readerOrder are flattened into a list of phrases, and
 * each phrase is resolved through ScreenReaderManager to a prerecorded or synthesised clip. Text
 * elements contribute their text. Elements also listed in observationColumns contribute either
 * item texts, each followed by a status phrase taken from the item's Animator state, or, when they
 * have no text children, counts of guessed, missed and remaining items. Phrases are awaited one at
 * a time, so they queue in list order, and the first request clears whatever was already queued.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using DG.Tweening;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using static System.Net.Mime.MediaTypeNames;
using static DearVRScripts.DearVR_PulsaiObjectPlacement;
using Mibeza;
using Sirenix.OdinInspector;
using static ObservationController;

public class SlideDescription_Observation : ScreenReaderSlideDescriptionOverride
{
    /// <summary>
    /// Looked up again on every PlaySlideDescription call.
    /// </summary>
    private ScreenReaderManager screenReaderManager;
    /// <summary>
    /// Elements are read in this order. Each is either a text itself or a container.
    /// </summary>
    [SerializeField]
    private List<GameObject> readerOrder = new List<GameObject>();
    /// <summary>
    /// The elements of readerOrder whose items carry observation animations.
    /// </summary>
    [SerializeField]
    private List<GameObject> observationColumns = new List<GameObject>();
    private List<string> texts = new List<string>();

    /// <summary>
    /// Names must match the Animator state names, because they are compared through ToString().
    /// </summary>
    private enum ObservationItemAnimation
    {
        Invisible,
        Visible,
        Guessed,
        Missed,
    }

    private enum ObservationSlideType
    {
        Single,
        Dual
    }

    private const string GUESSED_OBSERVATION_ILOC_ID = "observation_guessed";

    private const string MISSED_OBSERVATION_ILOC_ID = "observation_missed";

    private const string VISIBLE_OBSERVATION_ILOC_ID = "observation_visible";

    /// <summary>
    /// Phrase spoken between a count and the column total.
    /// </summary>
    private const string OUT_OF_ILOC_ID = "observation_out_of";

    /// <summary>
    /// async void, so callers get no task to await. Narration continues after the call returns.
    /// </summary>
    public override async void PlaySlideDescription(string slideID)
    {
        screenReaderManager = FindObjectOfType<ScreenReaderManager>();

        // Reset on each call so phrases from an earlier slide are not read again.
        texts = new List<string>();

        // Check if the ScreenReaderManager is null
        if (screenReaderManager == null)
        {
            return;
        }

        // Build the texts list in the desired order
        foreach (GameObject element in readerOrder)
        {
            // An element that is itself a text, such as a title, is read as it is.
            TextMeshProUGUI textComponent = element.GetComponent<TextMeshProUGUI>();
            // Add title text
            if (textComponent)
            {
                texts.Add(textComponent.text);
            }
            else
            {
                // Add observation texts by column
                TextMeshProUGUI[] textComponents = element.GetComponentsInChildren<TextMeshProUGUI>();
                // In a container, every descendant text is read. In observation columns, each text
                // is also followed by its status.
                if (textComponents != null && textComponents.Length > 0)
                {
                    foreach (TextMeshProUGUI itemText in textComponents)
                    {
                        if (observationColumns.Contains(element))
                        {
                            string translation = "";
                            // GetComponentInParent checks the text's own object first, then its
                            // ancestors, so the nearest Animator decides the item's state.
                            Animator animator = itemText.GetComponentInParent<Animator>();
                            if (animator != null)
                            {
                                // Only layer 0 of the Animator is checked.
                                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                                // Invisible items add nothing, so hidden answers are never read. A
                                // state matching none of the four names also adds nothing, as does
                                // a column text without an Animator.
                                if (stateInfo.IsName(ObservationItemAnimation.Invisible.ToString()))
                                {

                                }
                                else if (stateInfo.IsName(ObservationItemAnimation.Visible.ToString()))
                                {
                                    texts.Add(itemText.text);

                                    translation = I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + VISIBLE_OBSERVATION_ILOC_ID);
                                    texts.Add(translation);
                                }
                                else if (stateInfo.IsName(ObservationItemAnimation.Guessed.ToString()))
                                {
                                    texts.Add(itemText.text);

                                    translation = I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + GUESSED_OBSERVATION_ILOC_ID);
                                    texts.Add(translation);
                                }
                                else if (stateInfo.IsName(ObservationItemAnimation.Missed.ToString()))
                                {
                                    texts.Add(itemText.text);

                                    translation = I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + MISSED_OBSERVATION_ILOC_ID);
                                    texts.Add(translation);
                                }

                            }
                        }
                        else
                        {
                            // Containers that are not observation columns read every descendant
                            // text with no status.
                            texts.Add(itemText.text);
                        }

                    }

                }
                else if (observationColumns.Contains(element))
                {
                    // Because there are no textComponents it is a dual slide.
                    Animator[] columnItemAnimators = new Animator[0];
                    // GetComponentsInChildren also searches the element itself, so an Animator on
                    // the column object is counted as an item.
                    columnItemAnimators = element.GetComponentsInChildren(typeof(Animator)).Cast<Animator>().ToArray();


                    int totalColumnItems = 0;
                    int columItemsGuessed = 0;
                    int columnItemsMissed = 0;
                    // A column with no Animators adds no phrases.
                    if (columnItemAnimators.Length > 0)
                    {
                        // Worked example: 5 items with 2 guessed and 1 missed produce three
                        // groups. The groups are "2 guessed out of 5", "1 missed out of 5" and "5
                        // - 2 - 1 = 2 visible out of 5".
                        totalColumnItems = columnItemAnimators.Length;
                        foreach (var item in columnItemAnimators)
                        {
                            // Items in any other state count toward neither guessed nor missed, so
                            // they fall into the remaining count.
                            AnimatorStateInfo stateInfo = item.GetCurrentAnimatorStateInfo(0);
                            if (stateInfo.IsName(ObservationItemAnimation.Guessed.ToString()))
                            {
                                columItemsGuessed++;
                            }
                            else if (stateInfo.IsName(ObservationItemAnimation.Missed.ToString()))
                            {
                                columnItemsMissed++;
                            }
                        }

                        // Guessed count
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + columItemsGuessed));
                        // Counts are spoken through localisation keys. A count of 3 reads the
                        // translation of screen_reader/3, so every number up to the column size
                        // needs its own entry.
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + GUESSED_OBSERVATION_ILOC_ID));
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + OUT_OF_ILOC_ID));
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + totalColumnItems));

                        // Missed count
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + columnItemsMissed));
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + MISSED_OBSERVATION_ILOC_ID));
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + OUT_OF_ILOC_ID));
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + totalColumnItems));

                        // Correct count
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + (totalColumnItems - columItemsGuessed - columnItemsMissed)));
                        // The remaining count is paired with the visible phrase.
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + VISIBLE_OBSERVATION_ILOC_ID));
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + OUT_OF_ILOC_ID));
                        texts.Add(I2.Loc.LocalizationManager.GetTranslation(ScreenReaderManager.SCREEN_READER_ILOC_ID + "/" + totalColumnItems));
                    }
                }
            }
        }

        // Awaiting each request keeps the phrases in order. The clear flag is sent only for index
        // 0, so if texts[0] is empty and skipped, nothing clears the queue.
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
                    // An unmatched phrase is synthesised to a file named by its index, such as
                    // 3.wav directly under ScreenReader. Phrase 3 of the next slide overwrites it.
                    await screenReaderManager.RequestAudioClipGenerateAndPlay(bank, i.ToString(), texts[i], LocalizationManager.CurrentLanguageCode, i == 0);
                }
                else
                {
                    // The bank returned by the lookup tells RequestAudioClipPlay which extracted
                    // folder holds the clip.
                    await screenReaderManager.RequestAudioClipPlay(bank, id, LocalizationManager.CurrentLanguageCode, i == 0);
                }
            }
        }
    }
}
