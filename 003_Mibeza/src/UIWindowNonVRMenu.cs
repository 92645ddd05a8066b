/*
 * Available whenever active in the hierarchy, ignoring forceIgnore and any DialogUI state.
 */
using UnityEngine;
using UnityEngine.UI;
using Mibeza.UI;

public class UIWindowNonVRMenu : UIWindow
{
    public override bool Available()
    {
        return gameObject.activeInHierarchy;
    }
}
