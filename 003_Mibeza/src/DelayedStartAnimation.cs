/*
 * Hides a child TextMeshPro at start and later reveals it by growing its vertical scale from zero
 * to its saved size over a set duration. It can also play the named state on each listed Animator.
 * Both public methods run only when something else calls them. MakeTextVisible relies on Start
 * having found a child text, because textComponent is otherwise null.
 */
using TMPro;
using UnityEngine;
using System.Collections;

public class DelayedStartAnimation : MonoBehaviour
{
    public string START = "Start";
    [SerializeField]
    private float textAnimationDuration = 1f;
    public Animator[] animators;
    private TextMeshPro textComponent;
    private Vector3 textScale;

    public void Start()
    {
        if (GetComponentInChildren<TextMeshPro>() != null)
        {
            textComponent = GetComponentInChildren<TextMeshPro>();
            textScale = textComponent.transform.localScale;
            textComponent.enabled = false;
        }
    }

    public void MakeTextVisible()
    {
        StartCoroutine(MakeTextVisibleCoroutine());
    }

    IEnumerator MakeTextVisibleCoroutine()
    {
        textComponent.transform.localScale = new Vector3(textScale.x, 0f, textScale.z);
        textComponent.enabled = true;

        float timer = 0f;

        while (timer < textAnimationDuration)
        {
            timer += Time.deltaTime;
            // With a duration of 1 and 0.25 s frames, the y scale goes 0.25, 0.5, 0.75, 1. An
            // uneven last frame can push the ratio past 1, which the final assignment after the
            // loop sets back to the exact saved scale.
            textComponent.transform.localScale = new Vector3(textScale.x, textScale.y * (timer / textAnimationDuration), textScale.z);
            yield return new WaitForEndOfFrame();
        }

        textComponent.transform.localScale = textScale;
    }

    public void PlayDelayedAnimations()
    {
        foreach (Animator animator in animators)
        {
            animator.Play(START);
        }
    }
}
