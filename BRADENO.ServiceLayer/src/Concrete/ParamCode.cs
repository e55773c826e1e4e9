namespace BRADENO.ServiceLayer.Concrete;

public enum ParamCode //V1.2;
{
    SensorOnOff = 0, //UInt16;
    /// <summary>
    /// Codes 10 to 13 each carry one byte of a uint32 step count.
    /// </summary>
    ScanStepsCountByte0 = 10, // Number of Steps to acquire (Data Type: uint32);
    ScanStepsCountByte1 = 11,
    ScanStepsCountByte2 = 12,
    ScanStepsCountByte3 = 13,
}
