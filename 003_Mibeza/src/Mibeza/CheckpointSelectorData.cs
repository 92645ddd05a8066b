/*
 * Checkpoint selection data: the panels to request after choosing or cancelling; it always
 * validates.
 */
using Mibeza.Activities;
using Mibeza.Content;

namespace Mibeza
{
    public class CheckpointSelectorData : ActivityData
    {
        public override bool IsValid()
        {
            return true;
        }
        
        public PanelType previousPanel = PanelType.Categories;
        public PanelType nextPanel = PanelType.AvatarSelection;
        
    }
}
