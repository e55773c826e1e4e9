namespace BRADENO.BusinessObjects.Enums
{
    /// <summary>
    /// Progress of a series as MSeries.MeasurementState derives it; values as InMeasurementStateDto.
    /// </summary>
    public enum MeasurementStates
    {
        Incompatible, Complete, Incomplete, Empty, VariableStepLengthEmpty, VariableStepLengthValuesAvailable
    }
}
