/*
 * Reference mode options. NotSet is 0, so an unset value reads as NotSet.
 */
namespace DALTEDOR.Sync.BusinessObjects
{
    public enum ReferenceModeDto
    {
        NotSet = 0,
        HeadPointFixed = 1,
        FootPointFixedDepth0FootPoint = 2,
        FootPointFixedDepth0HeadPoint = 3
    }
}
