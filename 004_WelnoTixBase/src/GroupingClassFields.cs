/*
 * Short-backed flags naming grouping fields; combine bit values with |.
 */
namespace WelnoTix.Base
{
    [System.Flags]
    public enum GroupingClassFields : short
    {
        None = 0,

        Name = 1,

        Description = 2,

        CreationDate = 4,

        GroupItemList = 8,
    }
}
