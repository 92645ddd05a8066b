/*
 * Settings for the flat module selector, holding a page-key panel type; validation always passes.
 */
using Mibeza.Activities;
using Mibeza.Content;

namespace Mibeza
{
	public class ModuleFlatSelectorData : ActivityData
	{
        public PanelType nextPanel;
        public PanelType previousPanel;
        public PanelType panelType;

        public override bool IsValid()
        {
            return true;
        }
        public ModuleFlatSelectorData(PanelType panelType)
		{
            nextPanel = PanelType.Checkpoints;
            // Going back leads to Series when the VR feature is on, and to Categories otherwise.
            previousPanel = (AppSettings.Features.VR) ? PanelType.Series : PanelType.Categories;
            this.panelType = panelType;
        }
	}
}
