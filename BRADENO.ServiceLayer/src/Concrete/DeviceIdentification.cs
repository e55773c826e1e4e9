/*
 * Holds device identification values: type, software version, serial numbers, assembly type,
 * result record size, records per batch, and the laser sensor's base distance and range.
 */
namespace BRADENO.ServiceLayer.Concrete;

public struct DeviceIdentification
{
    public byte DeviceType;
    public byte SoftwareVersion;
    public ushort DeviceSerialNumber;

    public ushort AssemblyType;

    public byte NumberOfByteInResultRecord;
    public byte NumberOfRecordInBatch;

    public ushort LaserSensorSerialNumber;
    public ushort LaserSensorBaseDistance;
    public ushort LaserSensorRange;
}
