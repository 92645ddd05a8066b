/*
 * Runs a numeric countdown from countdownFrom with animator start and stop triggers. Each
 * ChangeNumber call lowers the count and, when it reaches zero, clears the text and stops, which
 * invokes the stored callback. The counting flag stops a second countdown from starting while one
 * is running.
 */
using System;
using Mibeza;
using Mibeza.Audio;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CountdownUI : MonoBehaviour
{
    [SerializeField] bool startOnAwake = false;
    [SerializeField] int countdownFrom = 3;
    [SerializeField] TextMeshProUGUI countTextElement;
    [SerializeField] Animator animator;
    [SerializeField] bool audio;

    int startTriggerID = Animator.StringToHash("Start");
    int stopTriggerID = Animator.StringToHash("Stop");

    int count;

    bool counting = false;
    Action onComplete;

    /// <summary>
    /// Example with countdownFrom 3: StartCountdown shows "3", the next two calls show "2" and "1",
    /// and the third call reaches 0. A beep plays for each non-zero number when audio is on.
    /// </summary>
    public void ChangeNumber()
    {
        count--;
        if (count != 0 && audio)
        {
            AudioController.Instance.PlayUI(UISounds.Beep);
        }

        if (count == 0)
        {
            countTextElement.text = "";
            StopCountdown();
        }
        else
        {
            countTextElement.text = count.ToString();
        }
    }

    private void Start()
    {
        if (startOnAwake)
        {
            StartCountdown();
        }
    }

    public void StartCountdown(Transform positionBetween = null, Action onComplete = null)
    {
        // With hideCountdown set, the callback runs at once and no countdown runs. A start while
        // already counting is ignored, and its callback is dropped.
        if (ConfigManager.GetBool("hideCountdown", false))
        {
            onComplete?.Invoke();
            return;
        }

        if (counting)
        {
            return;
        }

        this.onComplete = onComplete;

        // In VR with a target, the automatic user positioning is turned off and the countdown is
        // placed between the player's eyes and the target.
        if (AppSettings.Features.VR && positionBetween)
        {
            GetComponent<PositionForUser>().enabled = false;
            PositionHelper.Between(gameObject.transform, PlayerRigManager.Instance.ActiveRig.eyeTarget, positionBetween);
        }

        counting = true;
        count = countdownFrom;

        countTextElement.text = count.ToString();
        if (count != 0 && audio)
        {
            AudioController.Instance.PlayUI(UISounds.Beep);
        }
        animator.SetTrigger(startTriggerID);
    }

    /// <summary>
    /// The callback runs before counting is cleared. Calling this when no countdown is running does
    /// nothing.
    /// </summary>
    public void StopCountdown()
    {
        if (!counting)
        {
            return;
        }

        onComplete?.Invoke();
        counting = false;
        animator.SetTrigger(stopTriggerID);
    }
}
