/*
 * Settings for the series selector: a panel type for its page key, and defaults leading on to
 * Modules or back to Categories; validation always passes.
 */
using Mibeza.Activities;
using Mibeza.Content;

namespace Mibeza
{
	public class SeriesSelectorData : ActivityData
	{
        public PanelType panelType;
        public override bool IsValid()
        {
            return true;
        }

        public PanelType nextPanel = PanelType.Modules;
        public PanelType previousPanel = PanelType.Categories;
        public SeriesSelectorData(PanelType panelType)
        {
            this.panelType = panelType;
        }
    }
}
