/*
 * Activity data for avatar selection; it has no fields and always validates.
 */
using Mibeza.Activities;

namespace Mibeza
{
    public class AvatarSelectorData : ActivityData
    {
        public override bool IsValid()
        {
            return true;
        }
    }
}
