/*
 * Activity data for category selection; it has no fields and always validates.
 */
using Mibeza.Activities;

namespace Mibeza
{
    public class CategorySelectorData : ActivityData
    {
        public override bool IsValid()
        {
            return true;
        }
    }
}
