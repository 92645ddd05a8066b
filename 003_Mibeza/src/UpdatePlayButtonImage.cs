/*
 * Shows the play icon while the app is soft-paused and the pause icon otherwise; Start sets it
 * once, and later changes appear only when UpdateImage is called again.
 */
using Mibeza;
using UnityEngine;
using UnityEngine.UI;

public class UpdatePlayButtonImage : MonoBehaviour
{
    [SerializeField]
    private Image pauseGraphic;
    [SerializeField]
    private Sprite playIcon;
    [SerializeField]
    private Sprite pauseIcon;

    private void Start()
    {
        UpdateImage();
    }

    public void UpdateImage()
    {
        if (pauseGraphic == null)
        {
            return;
        }

        if (AppSettings.SoftPaused)
        {
            pauseGraphic.sprite = playIcon;
            return;
        }

        pauseGraphic.sprite = pauseIcon;
    }
}
