namespace BRADENO.ServiceLayer.Concrete;

public enum Command
{
    /// <summary>
    /// The numbers are protocol codes, and the gap from 4 to 6 must be kept.
    /// </summary>
    DeviceIdentification = 1, // Read only
    ReadParameter = 2, //V1.2;
    WriteParameter = 3, //V1.2;
    StartMeasurements = 7, //V1.2;
    StopMeasurements = 8, //V1.2;
}
