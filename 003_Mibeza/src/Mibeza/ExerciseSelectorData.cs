/*
 * Settings for the exercise selector: the panel type used as its page key, plus default panels.
 * IsValid always passes, so Initialise never fails on this data.
 */
using Mibeza.Activities;
using Mibeza.Content;

namespace Mibeza
{
	public class ExerciseSelectorData : ActivityData
	{
        public PanelType panelType;

        public override bool IsValid()
        {
            return true;
        }
        public PanelType nextPanel = PanelType.Checkpoints;
        public PanelType previousPanel = PanelType.Categories;
        public ExerciseSelectorData(PanelType panelType)
        {
            this.panelType = panelType;
        }
	}
}
