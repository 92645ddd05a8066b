/*
 * Draws a row of checkpoint dots for the current scenario and animates a highlight onto the
 * session's last passed checkpoint. On Start, Populate clears the holder and creates one dot per
 * checkpoint node shown on the menu or progression. It colours and centres the dots and places a
 * pulsing highlight one dot before the current one. When the parent popup shows, DelayedMove waits
 * half a second and MoveTo tweens the highlight forward, then colours the reached dot and fades in
 * the text.
 */
using System.Collections;
using System.Collections.Generic;
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MiniProgressBarUI : MonoBehaviour
{
    [SerializeField]
    private GameObject checkpointPrefab;

    [SerializeField] 
    private GameObject checkpointHighlightPrefab;
    
    [SerializeField] 
    private Color normalColor;

    [SerializeField] 
    private Color highlightColor;
    
    [SerializeField]
    private TextMeshProUGUI text;

    [SerializeField]
    private Image icon;
    
    [SerializeField] 
    private PopupUI popupUIParent;

    [SerializeField] 
    private RectTransform holder;

    [SerializeField]
    public float movementDuration;

    [SerializeField]
    private float spacing = 40f;
    
    private static readonly int pulseParam = Animator.StringToHash("Pulse");

    private List<Image> checkpoints = new List<Image>();

    /// <summary>
    /// Index among the shown dots of the last passed checkpoint, or -1 when none matches. MoveTo
    /// overwrites it with its clamped target.
    /// </summary>
    private int currentCheckpointIndex;
    private Animator highlight;
    private float offset;

    private enum HighlightMode
    {
        AllPassedCheckpoints,
        UpToCurrentCheckpoint
    }

    private void Start()
    {
        Scenegraph.DestroyChildren(holder);
        Populate();
    }

    private void Populate(HighlightMode highlightMode = HighlightMode.UpToCurrentCheckpoint)
    {
        // get checkpoints
        var scenario = ScenarioManager.Instance.CurrentScenario;
        var session = ScenarioManager.Instance.currentSession;

        var checkpointNodes = scenario.GetOrderedCheckpointNodes(true);
        
        // Instantiate highlight
        var highlightInstance = Instantiate(checkpointHighlightPrefab, holder);
        
        currentCheckpointIndex = -1;
        var index = 0;
        foreach (var node in checkpointNodes)
        {
            // Only flagged nodes get a dot, so dot indices can differ from node order indices.
            if (node.appearsOnMenu || node.appearsOnProgressionEvenIfNotOnMenu)
            {
                if (node.id == session.LastPassedCheckpoint)
                {
                    currentCheckpointIndex = index;
                }
                var instance = Instantiate(checkpointPrefab, holder)
                    .GetComponent<Image>();
                if (highlightMode == HighlightMode.AllPassedCheckpoints)
                {
                    instance.color = session.GetCheckpointProgressState(node.id) == Session.CheckpointProgressState.Complete
                        ? highlightColor
                        : normalColor;    
                }
                else
                {
                    // The index is still -1 for dots before the match, so those get
                    // highlightColor. The matching dot and later ones start normal, and MoveTo
                    // colours the matching dot.
                    instance.color = currentCheckpointIndex == -1 ? highlightColor : normalColor;
                }

                checkpoints.Add(instance);
                index++;
            }
        }
        text.DOFade(0, 0);
        icon.DOFade(1, 0);
        
        // Calculate offset from center. This lets us anchor x to 0.
        var width = holder.rect.width;
        var height = 25f;
        var pointsWidth = spacing * (checkpoints.Count-1);
        // Example: width 400, spacing 40 and 5 dots give pointsWidth 160 and offset 120, so the
        // dots sit at x 120, 160, …, 280.
        offset = (width - pointsWidth) / 2;
        // position checkpoints
        for (var i = 0; i < checkpoints.Count; i++)
        {
            checkpoints[i].rectTransform.localPosition = new Vector3(offset + i * spacing, -height);
        }

        // The highlight starts one dot back, so current index 3 starts at 2 and the popup animates
        // one step forward. With 0 or -1 it starts at 0.
        var highlightIndex = currentCheckpointIndex > 0 ? currentCheckpointIndex - 1 : 0;
        
        // position highlight and set pulse behavior
        highlight = highlightInstance.GetComponent<Animator>();
        highlight.GetComponent<RectTransform>().localPosition = new Vector3(offset + highlightIndex * spacing, -height);
        // Pulsing is off only when the current dot is the first one.
        highlight.SetBool(pulseParam, currentCheckpointIndex != 0);
        // set events

        popupUIParent.onShow = () => { StartCoroutine(DelayedMove(currentCheckpointIndex)); };
    }

    /// <summary>
    /// The index is read when the popup shows, not when Populate assigns the callback.
    /// </summary>
    private IEnumerator DelayedMove(int newPosIndex)
    {
        yield return new WaitForSeconds(0.5f);
        MoveTo(newPosIndex);
    }

    private void MoveTo(int newPosIndex)
    {
        // The move sound is decided before clamping, so -1 and 0 play none.
        if (newPosIndex > 0)
        {
            Mibeza.Audio.AudioController.Instance.PlayUI(Mibeza.Audio.UISounds.Move);
        }
        
        if (newPosIndex < 0)
        {
            newPosIndex = 0;
        }

        if (newPosIndex > checkpoints.Count - 1)
        {
            newPosIndex = checkpoints.Count - 1;
        }

        // Moving back returns the previously current dot to normalColor.
        if (newPosIndex < currentCheckpointIndex)
        {
            checkpoints[currentCheckpointIndex].DOColor(normalColor, 0.5f);
        }
        
        //disable pass indicator
        highlight.SetBool(pulseParam, false);
        icon.transform.DOScale(0.5f, 0.5f).SetEase(Ease.InBack);
        icon.DOFade(0, 0.5f);
        
        // tween movement
        highlight.GetComponent<RectTransform>().DOLocalMoveX(offset + newPosIndex * spacing, movementDuration).OnComplete(() =>
        {
            highlight.SetBool(pulseParam, true);
            text.DOFade(1, 0.5f);
            // tween color of checkpoint that was passed and play sound
            checkpoints[newPosIndex].DOColor(highlightColor, 0.5f);
            Mibeza.Audio.AudioController.Instance.PlayUI(Mibeza.Audio.UISounds.Checkpoint);
        });
        // set new current checkpoint index

        currentCheckpointIndex = newPosIndex;
    }
}
