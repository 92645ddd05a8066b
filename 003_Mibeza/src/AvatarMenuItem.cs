/*
 * Shows or hides one avatar menu entry by toggling its image and fading its canvas group over 0.1
 * s.
 */
using Mibeza;
using Mibeza.Utility;
using CurvedUI;
using DG.Tweening;
using UnityEngine;

public class AvatarMenuItem : MonoBehaviour
{
    [SerializeField] private bool visible = false;
    [SerializeField] private GameObject image;
    [SerializeField] private BSButton bsButton;
    [SerializeField] private CanvasGroup canvasGroup;

    public bool Visible
    {
        get
        {
            return visible;
        }
        set
        {
            visible = value;
        }
    }

    /// <summary>
    /// Visible changes at once, but the button is enabled or disabled only when the fade completes.
    /// In VR its mesh collider is refreshed only when the entry is shown.
    /// </summary>
    public void ChangeAvatarItemState(bool state)
    {
        image.SetActive(state);
        canvasGroup.DOFade(state ? 1 : 0, 0.1f).OnComplete(() =>
        {
            bsButton.enabled = state;
            if(AppSettings.Features.VR && state)
            {
                bsButton.UpdateMeshCollider();
            }
        });
        visible = state;
    }
}
