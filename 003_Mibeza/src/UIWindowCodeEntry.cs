/*
 * Available while active in the hierarchy and while busyOverlay is not showing, regardless of
 * forceIgnore.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWindowCodeEntry : UIWindow
{
    [SerializeField] private GameObject busyOverlay;

    public override bool Available()
    {
        return gameObject.activeInHierarchy && !busyOverlay.activeInHierarchy;
    }
}
