/*
 * Probe turnover types. None is 0, so it is the default.
 */
namespace DALTEDOR.Sync.BusinessObjects
{
    public enum TurnoverTypeDto
    {
        None = 0,
        Rotation180Degree = 1,
        TurnProbe = 2,
        Rotation90DegreeLeft = 3,
        Rotation180DegreePerStep = 4
    }
}
