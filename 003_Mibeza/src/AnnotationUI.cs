/*
 * Shows a text annotation for a limited time: Display activates the object, finds the child
 * Animator and text component on first use, sets the text, fires the Open trigger and records a
 * deadline. Update then fires Close once, after that deadline has passed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AnnotationUI : MonoBehaviour
{
    private TextMeshProUGUI textUI;
    private float timeOut;
    private bool visible;
    private Animator animator;

    public void Display(string text, float duration = 4.0f)
    {
        gameObject.SetActive(true);

        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (textUI == null)
        {
            textUI = GetComponentInChildren<TextMeshProUGUI>();
        }

        textUI.text = text;
        visible = true;
        // The deadline is absolute game time. For example, Display(text, 4) at time 10 closes on
        // the first frame after 14, and a new Display call moves the deadline.
        timeOut = Time.time + duration;

        animator.SetTrigger("Open");
    }

    public bool Visible {
        get { return visible; }
    }

    void Update()
    {
        if (visible)
        {
            if (Time.time > timeOut)
            {
                animator.SetTrigger("Close");
                visible = false;
            }
        }
    }
}
