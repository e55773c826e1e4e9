namespace SELDANOR.Bluetooth;

/// <summary>
/// Device manager contract. OpenCommunication returns NoError together with a stream, and any other
/// code otherwise.
/// </summary>
public interface IBluetoothManager : IDisposable
{
    /// <summary>
    /// Checks if a bluetooth radio is available. If no, no communication will be possible.
    /// </summary>
    bool IsBluetoothAvailable { get; }

    /// <summary>
    /// Pair with bluetooth device.
    /// </summary>
    /// <param name="bluetoothAddress"></param>
    /// <param name="pin"></param>
    /// <returns>true if pairing succeeded.</returns>
    bool Pair(string bluetoothAddress, string pin);

    /// <summary>
    /// Unpair with bluetooth device.
    /// </summary>
    /// <param name="bluetoothAddress">bluetooth address</param>
    void Unpair(string bluetoothAddress);

    /// <summary>
    /// Open a channel for communication.
    /// </summary>
    /// <param name="bluetoothAddress"></param>
    /// <param name="pin">Write the device PIN as four or six digits number. For example 'pin=1234'.
    /// You may also leave it blank, e.g. 'pin='.</param>
    /// <param name="variant"></param>
    /// <param name="stream"></param>
    /// <returns><see cref="BluetoothErrorCodes"/></returns>
    BluetoothErrorCodes OpenCommunication(string bluetoothAddress, string pin, BluetoothVariants variant, out Stream? stream);

    /// <summary>
    /// Open a channel for communication.
    /// 
    /// </summary>
    /// <param name="bluetoothAddress"></param>
    /// <param name="pin">Write the device PIN as four or six digits number. For example 'pin=1234'.
    /// You may also leave it blank, e.g. 'pin='.</param>
    /// <param name="variant"></param>
    /// <param name="stream"></param>
    /// <param name="cancellationToken"></param>
    /// <returns><see cref="BluetoothErrorCodes"/></returns>
    BluetoothErrorCodes OpenCommunication(string bluetoothAddress, string pin, BluetoothVariants variant, CancellationToken cancellationToken, out Stream? stream);

    /// <summary>
    /// Closes the communication.
    /// </summary>
    void CloseCommunication();

    /// <summary>
    /// Discovers the devices.
    /// </summary>
    /// <returns>List of <see cref="DeviceProxy"/></returns>
    IEnumerable<DeviceProxy> DiscoverDevices();

    /// <summary>
    /// Discovers the devices async.
    /// </summary>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>List of <see cref="DeviceProxy"/>.</returns>
    Task<IEnumerable<DeviceProxy>> DiscoverDevicesAsync(CancellationToken cancellationToken);


    /// <summary>
    /// LE-only discovery filtered by options. If addedDeviceCallback is given, it is called for
    /// each device as it is found, in addition to the returned list.
    /// </summary>
    Task<IEnumerable<DeviceProxy>> DiscoverLEDevicesAsync(DiscoverOptions options, CancellationToken cancellationToken,
        Action<DeviceProxy>? addedDeviceCallback = null);
}
