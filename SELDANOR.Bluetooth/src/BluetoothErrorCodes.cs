/*
 * Codes for Bluetooth outcomes, where NoError is zero and every other member names one failure.
 */
namespace SELDANOR.Bluetooth;

public enum BluetoothErrorCodes
{
    NoError = 0,
    NoBluetoothRadio,
    ConnectFailed = 2,
    DeviceNotFound = 3,
    ConnectToGattServerFailed = 4,
    ConnectGattSerialServiceFailed = 5,
    ConnectGattSerialServiceReadingFailed = 6,
    ConnectGattSerialServiceReadingNotifyMissing = 7,
    ConnectGattSerialServiceWritingFailed = 8,
    ConnectGattSerialServiceWritingWritePropertyMissing = 9,
    /// <summary>
    /// Members without an explicit value continue from the one before, so this is 10 and the last
    /// member is 15.
    /// </summary>
    RadioModeIssue,
    NoBluetoothPermission,
    NoDoodlePerden,
    DeviceNotAvailable,
    ServiceNotFoundOnDevice,
    GattServiceNotAvailable
}
