/*
 * Settings for the series-scoped module selector. Only a non-empty seriesID passes validation, and
 * the handler appends that ID to its page key.
 */
using Mibeza.Activities;
using Mibeza.Content;

namespace Mibeza
{
	public class ModuleSelectorData : ActivityData
	{
		public string seriesID;
        public PanelType panelType;
        public override bool IsValid()
        {
            return !(string.IsNullOrEmpty(seriesID));
        }
        public PanelType nextPanel = PanelType.Checkpoints;
        public PanelType previousPanel = PanelType.Series;
        public ModuleSelectorData(PanelType panelType)
        {
            this.panelType = panelType;
        }
	}
}
