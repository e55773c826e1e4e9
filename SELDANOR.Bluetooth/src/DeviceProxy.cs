/*
 * Holds one device's name, address, Bluetooth variant and battery level.
 */
namespace SELDANOR.Bluetooth;

public class DeviceProxy
{
    public string DeviceName { get; set; }

    public string DeviceAddress { get; set; }
    public BluetoothVariants Variant { get; set; }
    public ushort BatteryLevel { get; set; }
}
