/*
 * Base class. Subclasses override its empty PlaySlideDescription to narrate slides.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ScreenReaderSlideDescriptionOverride : MonoBehaviour
{
    public virtual void PlaySlideDescription(string slideID)
    {
    }
}
