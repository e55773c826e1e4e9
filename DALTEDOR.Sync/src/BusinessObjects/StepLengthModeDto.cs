/*
 * Step length modes. Fixed is 0, so it is the default.
 */
namespace DALTEDOR.Sync.BusinessObjects
{
    public enum StepLengthModeDto
    {
        Fixed = 0,
        FixedDiaphragmwall = 1,
        Variable = 2
    }
}
