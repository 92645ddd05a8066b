/*
 * Available here depends only on whether the element's BSButton is enabled, ignoring active state
 * and interactability.
 */
using Mibeza.UI;
using Mibeza.Utility;

public class UIElementJournalSection : UIElement
{
    public override bool Available()
    {
        if (forceIgnore)
        {
            return false;
        }

        BSButton bsButton = GetComponent<BSButton>();
        return bsButton.enabled;
    }
}
