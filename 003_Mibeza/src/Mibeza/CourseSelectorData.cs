/*
 * Course selection data holding the panel type given to its constructor, plus the next (Units) and
 * previous (Categories) panels; it always validates.
 */
using Mibeza.Activities;
using Mibeza.Content;

namespace Mibeza
{
    public class CourseSelectorData : ActivityData
    {
        public Content.PanelType panelType;

        public override bool IsValid() {
            return true;
        }
        
        public PanelType nextPanel = PanelType.Units;
        public PanelType previousPanel = PanelType.Categories;

        public CourseSelectorData(PanelType panelType)
        {
            this.panelType = panelType;
        }
    }
}
