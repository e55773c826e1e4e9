namespace BRADENO.BusinessObjects.Enums
{
    /// <summary>
    /// In the order of MSeriesDataService.StepLengthModeXmlStr.
    /// </summary>
    public enum StepLengthMode { Fixed, Variable, Continuous }

    /// <summary>
    /// State of a continuous (motor) measurement, in the order of the XML strings.
    /// </summary>
    public enum ContinuousMeasurementState { Empty, Cancelled, Complete }
}
