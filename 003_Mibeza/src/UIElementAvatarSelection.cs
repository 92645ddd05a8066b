/*
 * Available here follows only the visibility of the nearest parent AvatarMenuItem, unless
 * forceIgnore.
 */
using Mibeza.UI;

public class UIElementAvatarSelection : UIElement
{
    public override bool Available()
    {
        if (forceIgnore)
        {
            return false;
        }

        AvatarMenuItem amui = GetComponentInParent<AvatarMenuItem>();

        return amui.Visible;
    }
}
