/*
 * Connects three buttons to shortcut requests, one each for skip node, fast forward and rewind,
 * and forwards them through ShortcutController.RequestShortcut.
 */
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShortcutOverlay : MonoBehaviour
{
    #region Private

    [SerializeField] Button skipButton;
    [SerializeField] Button fastForwardButton;
    [SerializeField] Button rewindButton;

    void Start()
    {
        // The listeners are added once in Start and never removed, so they stay attached for the
        // buttons' lifetime.
        skipButton.onClick.AddListener(() => ShortcutController.RequestShortcut(ShortcutController.ControlEvent.SkipNode));
        fastForwardButton.onClick.AddListener(() => ShortcutController.RequestShortcut(ShortcutController.ControlEvent.FastForward));
        rewindButton.onClick.AddListener(() => ShortcutController.RequestShortcut(ShortcutController.ControlEvent.Rewind));
    }

    #endregion

}
