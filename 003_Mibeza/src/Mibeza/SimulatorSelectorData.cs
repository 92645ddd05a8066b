/*
 * Settings for the simulator selector: a panel type for its page key, with defaults of Checkpoints
 * as the next panel and Categories as the previous one; validation always passes.
 */
using Mibeza.Activities;
using Mibeza.Content;

namespace Mibeza
{
	public class SimulatorSelectorData : ActivityData
	{
        public PanelType panelType;
        public override bool IsValid()
        {
            return true;
        }
        public PanelType nextPanel = PanelType.Checkpoints;
        public PanelType previousPanel = PanelType.Categories;
        public SimulatorSelectorData(PanelType panelType)
        {
            this.panelType = panelType;
        }
    }
}
