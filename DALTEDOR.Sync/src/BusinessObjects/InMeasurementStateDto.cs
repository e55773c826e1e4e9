/*
 * Completeness states of a measurement. Incompatible is 0, so it is the default value.
 */
namespace DALTEDOR.Sync.BusinessObjects
{
    public enum InMeasurementStateDto
    {
        Incompatible = 0,
        Complete = 1,
        Incomplete = 2,
        Empty = 3,
        VariableStepLengthEmpty = 4,
        VariableStepLengthValuesAvailable = 5
    }
}
