/*
 * Available only while its own Button exists and is interactable and the object is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWindowPauseButton : UIWindow
{
    public override bool Available()
    {
        Button button = GetComponent<Button>();
        return button && button.interactable && gameObject.activeSelf && gameObject.activeInHierarchy;
    }
}
