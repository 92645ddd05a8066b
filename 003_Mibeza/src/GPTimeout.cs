using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using TMPro;

public class GPTimeout : MonoBehaviour
{
    [HideInInspector]
    public GenericPopupSequence mainSequence;
    [HideInInspector]
    public int popupDuration;
    public bool showUI;
    [SerializeField]
    private TMP_Text countdownText;
    [SerializeField]
    private Image countdownImage;

    private float countdown;
    private bool countdownFinished;

    /// <summary>
    /// countdown starts from popupDuration, which is set elsewhere since it is hidden in the
    /// inspector.
    /// </summary>
    void Start()
    {
        mainSequence = GetComponent<GenericPopupSequence>();

        countdownFinished = false;
        countdown = popupDuration;

        /// Indicates the GP node has finished
        StartCoroutine(AllowCountdown());
    }

    private void Update()
    {
        // Soft pause freezes the countdown.
        if (!AppSettings.SoftPaused)
        {
            countdown -= Time.deltaTime;

            ShowUICountdown();

            if (countdown <= 0)
            {
                /// Used in the AllowCountdown coroutine to indicate the start node has finished
                countdownFinished = true;
            }
        }
    }


    private IEnumerator AllowCountdown()
    {
        // Ends either on timeout or when the dialog is interrupted by something else.
        while (!countdownFinished && !mainSequence.dialogUI.Interrupted)
        {
            yield return null;
        }

        /// GP node finished, so this will tell the GPNode switch to show the next node
        mainSequence.dialogUI.Interrupted = true;
    }

    private void ShowUICountdown()
    {
        if (!showUI)
        {
            return;
        }

        // Clamped so the display never shows a negative number or more than the duration.
        var value = Mathf.Clamp(countdown, 0, popupDuration);
        countdownText.text = Mathf.RoundToInt(value).ToString();
    }
}
