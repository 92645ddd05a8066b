/*
 * Moves a scrollbar's value by step and clamps it to 0..1. For example, 0.95 plus 0.1 gives 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarIncrementer : MonoBehaviour
{
    public Scrollbar target;
    public float step = 0.1f;

    public Button upButton;
    public Button downButton;

    public void Increment()
    {
        target.value = Mathf.Clamp(target.value + step, 0.0f, 1.0f);
    }

    public void Decrement()
    {
        target.value = Mathf.Clamp(target.value - step, 0.0f, 1.0f);
    }
}
