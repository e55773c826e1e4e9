/*
 * Pairs, unpairs, discovers and connects to Bluetooth devices through the InTheHand library, for
 * both Classic and LE. The radio, the Classic client and the current LE stream live in fields that
 * all methods share, and Dispose releases them. The radio is looked up lazily on first use. The
 * discovery methods return DeviceProxy lists and log errors instead of throwing. OpenCommunication
 * parses the address, retries the variant-specific connect up to five times and hands back a
 * Stream. CloseCommunication only closes the Classic client, so an LE stream stays open and a
 * later open to the same address can reuse it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InTheHand.Bluetooth;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using NLog;

namespace SELDANOR.Bluetooth;

public class BluetoothManager: IBluetoothManager, IDisposable
{
    private readonly Logger _logger = LogManager.GetLogger("BluetoothManager");

    /// <summary>
    /// A new client is created on every discovery and every Classic connect. The latest instance is
    /// the one that CloseCommunication and Dispose close.
    /// </summary>
    private BluetoothClient _classicClient = null;
    /// <summary>
    /// Filled lazily by discovery, the Classic connect or IsBluetoothAvailable, then reused until
    /// Dispose.
    /// </summary>
    private BluetoothRadio _bluetoothRadio;
    /// <summary>
    /// At most one LE stream is kept. OpenCommunicationLEInternal returns it for the same address
    /// and replaces it for any other address.
    /// </summary>
    private CustomSerialBlutoothLEStream _currentLEStream;
    
    public BluetoothManager()
    {
    }

    #region IDisposable
        
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Each field is set to null after disposal, so a second Dispose call finds nothing to release.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (_classicClient != null)
            {
                _classicClient.Dispose();
                _classicClient = null;
            }

            if (_bluetoothRadio != null)
            {
                _bluetoothRadio.Dispose();
                _bluetoothRadio = null;
            }

            if (_currentLEStream is not null)
            {
                _currentLEStream.Dispose();
                _currentLEStream = null;
            }
        }
    }

    #endregion
        
    /// <summary>
    /// Returns the library's pairing result. An address string that doesn't parse is logged and
    /// yields false without contacting any device.
    /// </summary>
    public bool Pair(string bluetoothAddress, string pin)
    {
        if (BluetoothAddress.TryParse(bluetoothAddress, out BluetoothAddress bluetoothAddressParsed))
        {
            bool pairSuccessful = BluetoothSecurity.PairRequest(bluetoothAddressParsed, pin);
            return pairSuccessful;
        }
        else
        {
            _logger.Warn("Pairing failed. Could not parse adress: " + bluetoothAddress);
            return false;
        }
    }
        
    /// <summary>
    /// The outcome of the removal is not reported to the caller. An unparseable address is only
    /// logged.
    /// </summary>
    public void Unpair(string bluetoothAddress)
    {
        _logger.Debug("Unpairing: " + bluetoothAddress);
        if (BluetoothAddress.TryParse(bluetoothAddress, out BluetoothAddress bluetoothAddressParsed))
        {
            BluetoothSecurity.RemoveDevice(bluetoothAddressParsed);
        }
        else
        {
            _logger.Warn("Unpairing failed. Could not parse adress: " + bluetoothAddress);
        }
    }

    /// <summary>
    /// Runs a blocking Classic inquiry and turns each device found into a DeviceProxy with Variant
    /// Classic. Any exception is logged, and the devices collected so far are still returned.
    /// </summary>
    public IEnumerable<DeviceProxy> DiscoverDevices()
    {
        var result = new List<DeviceProxy>();
            
        try
        {
            // Unlike the DefaultRadio property, a failing radio lookup here is not turned into
            // null. It lands in the catch below and ends discovery with the list as it stands.
            if (_bluetoothRadio == null)
            {
                _bluetoothRadio = BluetoothRadio.Default;
                _logger.Debug("PrimaryRadio: {0} {1} {2}", _bluetoothRadio.Name, _bluetoothRadio.LocalAddress, _bluetoothRadio.Mode);
            }

            _logger.Info("Discovering devices...");
            // A fresh client is created for each call, and the finally block closes it.
            _classicClient = new BluetoothClient();
            var bluetoothDeviceInfoCollection = _classicClient.DiscoverDevices();
            // Count() walks the collection once just for this log line; the foreach walks it
            // again.
            _logger.Info("Discovered {0} devices", bluetoothDeviceInfoCollection.Count());
            foreach (var deviceInfo in bluetoothDeviceInfoCollection)
            {
                _logger.Info("Discovered device {0} with address {1}", deviceInfo.DeviceName, deviceInfo.DeviceAddress);
                // Refreshes the cached info up to 10 times, one second apart, while the name is
                // empty or starts with the same character as the address text. Example: address
                // text starting with '0' and a name starting with '0' keeps looping, while a name
                // starting with 'A' stops at once. The worst case adds about ten seconds per
                // device.
                var counter = 10;
                while ((String.IsNullOrEmpty(deviceInfo.DeviceName) || deviceInfo.DeviceAddress.ToString()[0] == deviceInfo.DeviceName[0]) && counter > 0)
                {
                    _logger.Info("Refreshing device {0}...", deviceInfo.DeviceName);
                    Thread.Sleep(1000);
                    deviceInfo.Refresh();
                    _logger.Info("Device {0} with address {1} refreshed.", deviceInfo.DeviceName, deviceInfo.DeviceAddress);
                    counter--;
                }
                
                // The name is taken as it stands after the last refresh, so it can still be empty
                // when all ten tries are used up.
                result.Add(new DeviceProxy
                {
                    DeviceName = deviceInfo.DeviceName,
                    DeviceAddress = deviceInfo.DeviceAddress.ToString(),
                    Variant = BluetoothVariants.Classic
                });
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Discover devices failed.");
        }
        finally
        {
            // Runs on both success and failure. The null-conditional call covers the case where no
            // client was ever created.
            _classicClient?.Close();
        }
            
        return result;
    }
        
    /// <summary>
    /// Follows the same flow as DiscoverDevices without blocking the caller: the inquiry runs on a
    /// pool task and the refresh pauses are awaited. Cancelling during a pause throws
    /// OperationCanceledException, which the catch logs, and the devices collected so far are
    /// returned.
    /// </summary>
    public async Task<IEnumerable<DeviceProxy>> DiscoverDevicesAsync(CancellationToken cancellationToken)
    {
        var deviceProxies = new List<DeviceProxy>();
            
        try
        {
            if (_bluetoothRadio == null)
            {
                _bluetoothRadio = BluetoothRadio.Default;
                _logger.Debug("PrimaryRadio: {0} {1} {2}", _bluetoothRadio.Name, _bluetoothRadio.LocalAddress, _bluetoothRadio.Mode);
            }

            _logger.Info("Discovering classic devices...");

            // Async version does not work on Android because of: https://github.com/inthehand/32feet/issues/615

            var bluetoothDeviceInfoCollection = await Task.Factory.StartNew(() =>
            {
                // The token only keeps the task from starting. Once DiscoverDevices is running,
                // the token does not interrupt it.
                _classicClient = new BluetoothClient();
                return _classicClient.DiscoverDevices();
            }, cancellationToken).ConfigureAwait(false);

            _logger.Info($"Discovered {bluetoothDeviceInfoCollection.Count()} classic devices");

            foreach (var deviceInfo in bluetoothDeviceInfoCollection)
            {
                _logger.Info($"Discovered classic device '{deviceInfo.DeviceName}' with address '{deviceInfo.DeviceAddress}'");
                var counter = 10;
                // Uses the same refresh rule as the synchronous version, and also stops as soon as
                // cancellation is requested.
                while ((String.IsNullOrEmpty(deviceInfo.DeviceName) || deviceInfo.DeviceAddress.ToString()[0] == deviceInfo.DeviceName[0]) && counter > 0 && cancellationToken.IsCancellationRequested == false )
                {
                    _logger.Info($"Refreshing classic device '{deviceInfo.DeviceName}' with address '{deviceInfo.DeviceAddress}'");
                    await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                    deviceInfo.Refresh();
                    // counter starts at 10 and is decremented after this log line, so 11 - counter
                    // reports try 1 first and try 10 last.
                    _logger.Info($"Device '{deviceInfo.DeviceName}' with address '{deviceInfo.DeviceAddress}' refreshed. Try #{11 - counter}");
                    counter--;
                }

                deviceProxies.Add(new DeviceProxy
                {
                    DeviceName = deviceInfo.DeviceName,
                    DeviceAddress = deviceInfo.DeviceAddress.ToString(),
                    Variant = BluetoothVariants.Classic
                });
            }

            _logger.Info("Discovering classic devices...finished");
        }
        catch (Exception e)
        {
            _logger.Error(e, "Discovering classic devices...failed.");
        }
        finally
        {
            _classicClient?.Close();
        }

        return deviceProxies;
    }

    /// <summary>
    /// Builds scan filters from options, then takes a platform path. Android and iOS show the
    /// system device picker and return at most one device. Windows scans and returns every match,
    /// calling addedDeviceCallback for each device as it is added. On any other OS the list stays
    /// empty. Errors outside the per-device loop are logged, and whatever was collected is
    /// returned.
    /// </summary>
    public async Task<IEnumerable<DeviceProxy>> DiscoverLEDevicesAsync(DiscoverOptions options, CancellationToken cancellationToken, Action<DeviceProxy> addedDeviceCallback)
    {
        var deviceProxies = new List<DeviceProxy>();
            
        try
        {
            if (_bluetoothRadio == null)
            {
                _bluetoothRadio = BluetoothRadio.Default;
                _logger.Debug("PrimaryRadio: {0} {1} {2}", _bluetoothRadio.Name, _bluetoothRadio.LocalAddress, _bluetoothRadio.Mode);
            }

            var deviceOptions = new RequestDeviceOptions();

            // Each allowed name prefix becomes a separate scan filter.
            if (options.AllowedNamePrefixes is not null)
            {
                foreach (var namePrefix in options.AllowedNamePrefixes)
                {
                    deviceOptions.Filters.Add(new BluetoothLEScanFilter
                    {
                        NamePrefix = namePrefix
                    });
                }
            }

            // Keeps only devices that advertise the GATT service used by
            // CustomSerialBlutoothLEStream.
            if (options.OnlyDevicesWithCustomSerialService)
            {
                deviceOptions.Filters.Add(new BluetoothLEScanFilter
                {
                    Services =
                    {
                        BluetoothUuid.FromGuid(CustomSerialBlutoothLEStream.GattServiceGuid)
                    }
                });
            }

            // Both queries need a GATT connection, so the flag is switched on here. The later
            // blocks check options.ConnectToGattServer rather than the query flags.
            if (options.QueryBatteryService || options.QueryGenericAccessService)
            {
                options.ConnectToGattServer = true;
            }

            // If neither prefixes nor the service filter were added, every device is accepted.
            if (deviceOptions.Filters.Any())
            {
                deviceOptions.AcceptAllDevices = false;
            }
            else
            {
                deviceOptions.AcceptAllDevices = true;
            }

            if (OperatingSystem.IsAndroid() || OperatingSystem.IsIOS())
            {
                // The user picks a single device. A null result returns an empty list before any
                // GATT work is done.
                var device = await InTheHand.Bluetooth.Bluetooth.RequestDeviceAsync(deviceOptions).ConfigureAwait(ConfigureAwaitOptions.ContinueOnCapturedContext);
                if (device is null)
                {
                    return new List<DeviceProxy>();
                }

                var proxy = new DeviceProxy
                {
                    DeviceAddress = device.Id,
                    Variant = BluetoothVariants.LE
                };

                // Unlike the Windows path, a failed GATT connect here is only logged, and the
                // service queries still run.
                if (options.ConnectToGattServer)
                {
                    if (!device.Gatt.IsConnected)
                    {
                        // ConnectAsync is awaited without the cancellation token, so cancelling
                        // doesn't interrupt it.
                        await device.Gatt.ConnectAsync();
                    }

                    if (!device.Gatt.IsConnected)
                    {
                        _logger.Error(device.Id + " " + device.Name + ": Can't connect to GATT server.");
                    }
                    
                    if (options.QueryGenericAccessService)
                    {
                        // The Device Name characteristic of Generic Access is decoded as UTF-8. An
                        // empty result leaves DeviceName unset.
                        var genericAccessService = await device.Gatt.GetPrimaryServiceAsync(GattServiceUuids.GenericAccess);
                        if (genericAccessService is not null)
                        {
                            var deviceNameCharacteristic = await genericAccessService.GetCharacteristicAsync(GattCharacteristicUuids.DeviceName);
                            if (deviceNameCharacteristic is not null)
                            {
                                var deviceNameValue = await deviceNameCharacteristic.ReadValueAsync();
                                var deviceName = System.Text.Encoding.UTF8.GetString(deviceNameValue);
                                if (!string.IsNullOrEmpty(deviceName))
                                {
                                    proxy.DeviceName = deviceName;
                                }
                            }
                        }
                    }

                    if (options.QueryBatteryService)
                    {
                        var batteryService = await device.Gatt.GetPrimaryServiceAsync(GattServiceUuids.Battery);
                        if (batteryService is not null)
                        {
                            var batteryLevelCharacteristic = await batteryService.GetCharacteristicAsync(GattCharacteristicUuids.BatteryLevel);
                            if (batteryLevelCharacteristic is not null)
                            {
                                var batteryLevelValue = await batteryLevelCharacteristic.ReadValueAsync();
                                // The Battery Level characteristic holds one byte, so the first
                                // byte is used, or 0 for an empty read. A missing service sets 0,
                                // while a missing characteristic leaves BatteryLevel untouched.
                                proxy.BatteryLevel = batteryLevelValue.FirstOrDefault();
                            }
                        }
                        else
                        {
                            proxy.BatteryLevel = 0;
                        }
                    }
                }

                // The advertised name, when present, overrides the one read from Generic Access.
                if (!string.IsNullOrEmpty(device.Name))
                {
                    proxy.DeviceName = device.Name;
                }
                
                return new List<DeviceProxy> { proxy };
            }

            if (OperatingSystem.IsWindows())
            {
                _logger.Info("Discovering LE devices...");
                // Devices are handled only after the scan call returns, one at a time.
                var devices = await InTheHand.Bluetooth.Bluetooth.ScanForDevicesAsync(deviceOptions, cancellationToken);

                foreach (var device in devices)
                {
                    try
                    {
                        // Checked before each device, so cancelling keeps the proxies already
                        // added.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        var proxy = new DeviceProxy
                        {
                            DeviceAddress = device.Id,
                            Variant = BluetoothVariants.LE
                        };

                        if (options.ConnectToGattServer)
                        {
                            if (!device.Gatt.IsConnected)
                            {
                                await device.Gatt.ConnectAsync();
                            }

                            // A device whose GATT server won't connect is skipped and never
                            // reaches the callback or the list.
                            if (!device.Gatt.IsConnected)
                            {
                                _logger.Debug(device.Id + " " + device.Name + ": Can't connect to GATT server. Skipping device.");
                                continue;
                            }
                            
                            if (options.QueryGenericAccessService)
                            {
                                var genericAccessService = await device.Gatt.GetPrimaryServiceAsync(GattServiceUuids.GenericAccess);
                                if (genericAccessService is not null)
                                {
                                    var deviceNameCharacteristic = await genericAccessService.GetCharacteristicAsync(GattCharacteristicUuids.DeviceName);
                                    if (deviceNameCharacteristic is not null)
                                    {
                                        var deviceNameValue = await deviceNameCharacteristic.ReadValueAsync();
                                        var deviceName = System.Text.Encoding.UTF8.GetString(deviceNameValue);
                                        if (!string.IsNullOrEmpty(deviceName))
                                        {
                                            proxy.DeviceName = deviceName;
                                        }
                                    }
                                }
                            }
                            
                            if (options.QueryBatteryService)
                            {
                                var batteryService = await device.Gatt.GetPrimaryServiceAsync(GattServiceUuids.Battery);
                                if (batteryService is not null)
                                {
                                    var batteryLevelCharacteristic = await batteryService.GetCharacteristicAsync(GattCharacteristicUuids.BatteryLevel);
                                    if (batteryLevelCharacteristic is not null)
                                    {
                                        var batteryLevelValue = await batteryLevelCharacteristic.ReadValueAsync();
                                        proxy.BatteryLevel = batteryLevelValue.FirstOrDefault();
                                    }
                                }
                                else
                                {
                                    proxy.BatteryLevel = 0;
                                }
                            }
                        }
                        
                        if (!string.IsNullOrEmpty(device.Name))
                        {
                            proxy.DeviceName = device.Name;
                        }

                        _logger.Info($"Discovered LE device '{proxy.DeviceName}' with address '{proxy.DeviceAddress}'");
                        // The callback runs before the proxy joins the returned list. If the
                        // callback throws, the catch below logs it and that device is left out.
                        addedDeviceCallback?.Invoke(proxy);
                        deviceProxies.Add(proxy);
                    }
                    catch (Exception e)
                    {
                        // A failure on one device is logged, and the loop moves on to the next
                        // device.
                        _logger.Error(e, "Add device " + device.Id + " failed.");
                    }
                }

                _logger.Info("Discovering LE devices...finished");
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Discovering LE devices failed.");
        }

        return deviceProxies;
    }

    /// <summary>
    /// Parses the address and delegates with a token that never cancels. An unparseable address
    /// returns ConnectFailed with a null stream and no retry.
    /// </summary>
    public BluetoothErrorCodes OpenCommunication(string bluetoothAddress, string pin, BluetoothVariants variant, out Stream stream)
    {
        if (BluetoothAddress.TryParse(bluetoothAddress, out BluetoothAddress bluetoothAddressParsed))
        {
            return OpenCommunication(bluetoothAddressParsed, pin, variant, out stream);
        }
        else
        {
            _logger.Warn("OpenCommunication failed. Could not parse adress: " + bluetoothAddress);
            stream = null;
            return BluetoothErrorCodes.ConnectFailed;
        }
    }

    private BluetoothErrorCodes OpenCommunication(BluetoothAddress address, string pin, BluetoothVariants variant, out Stream stream)
    {
        return OpenCommunication(address, pin, variant, new CancellationToken(), out stream);
    }
        
    /// <summary>
    /// Same as the overload above, but the caller's token is checked before each connect attempt.
    /// </summary>
    public BluetoothErrorCodes OpenCommunication(string bluetoothAddress, string pin, BluetoothVariants variant, CancellationToken cancellationToken, out Stream stream)
    {
        if (BluetoothAddress.TryParse(bluetoothAddress, out BluetoothAddress bluetoothAddressParsed))
        {
            return OpenCommunication(bluetoothAddressParsed, pin, variant, cancellationToken, out stream);
        }
        else
        {
            _logger.Warn("OpenCommunication failed. Could not parse adress: " + bluetoothAddress);
            stream = null;
            return BluetoothErrorCodes.ConnectFailed;
        }
    }
        
    /// <summary>
    /// Tries the variant-specific connect up to five times. NoError, NoBluetoothRadio and any
    /// unlisted code return at once; each listed code counts as a failed try. For Classic, every
    /// failure closes the client, and once counter exceeds 3 a pairing request with pin is sent,
    /// which happens after the 4th and 5th failures. If the token is already cancelled, the loop is
    /// skipped and NoError is returned with a null stream.
    /// </summary>
    private BluetoothErrorCodes OpenCommunication(BluetoothAddress address, string pin, BluetoothVariants variant, CancellationToken cancellationToken, out Stream stream)
    {
        var result = BluetoothErrorCodes.NoError;
        stream = null;

        var counter = 0;
        while (counter < 5 && !cancellationToken.IsCancellationRequested)
        {
            switch (variant)
            {
                case BluetoothVariants.Classic:
                    result = OpenCommunicationClassicInternal(address, out stream);
                    break;
                case BluetoothVariants.LE:
                // Any variant other than Classic is handled as LE, with the address passed as
                // text.
                default:
                    result = OpenCommunicationLEInternal(address.ToString(), out stream);
                    break;
            }

            switch (result)
            {
                case BluetoothErrorCodes.NoError:
                case BluetoothErrorCodes.NoBluetoothRadio:
                default:
                    return result;
                case BluetoothErrorCodes.ConnectFailed:
                case BluetoothErrorCodes.RadioModeIssue:
                case BluetoothErrorCodes.NoBluetoothPermission:
                case BluetoothErrorCodes.NoDoodlePerden:
                case BluetoothErrorCodes.DeviceNotAvailable:
                case BluetoothErrorCodes.ServiceNotFoundOnDevice:
                case BluetoothErrorCodes.GattServiceNotAvailable:
                    _logger.Warn("Retrying to connect... x{0}", counter + 1);
                    counter++;
                    switch (variant)
                    {
                        case BluetoothVariants.Classic:
                            // Closing the Classic client releases the socket before the next
                            // attempt creates a fresh client.
                            CloseCommunication();
                            if (counter > 3)
                            {
                                _logger.Info("Pairing device {0}...", address);
                                // The pairing result is only logged, and the loop continues either
                                // way.
                                var pairSuccessful = BluetoothSecurity.PairRequest(address, pin);
                                _logger.Info("Device {0} paired: {1}", address, pairSuccessful);
                            }
                            break;
                        case BluetoothVariants.LE:
                        default:
                            break;
                    }
                    break;
            }
        }

        // Reached only after five counted failures or after cancellation. result then holds the
        // code from the last attempt.
        return result;
    }

    /// <summary>
    /// Connects a fresh client to the Serial Port service at the address and returns its stream.
    /// Only a SocketException becomes ConnectFailed; any other exception propagates to the caller.
    /// </summary>
    private BluetoothErrorCodes OpenCommunicationClassicInternal(BluetoothAddress address, out Stream stream)
    {
        _logger.Debug("OpenCommunication");

        var result = BluetoothErrorCodes.NoError;
        stream = null;

        // DefaultRadio turns a failed lookup into null, which is reported below as
        // NoBluetoothRadio instead of an exception.
        if (_bluetoothRadio == null)
        {
            _bluetoothRadio = DefaultRadio;
        }

        if (_bluetoothRadio == null)
        {
            // No bluetooth radio found.
            _logger.Warn("BluetoothRadio.PrimaryRadio is null!");
            _logger.Warn("BluetoothRadio.PrimaryRadio is null! Bluetooth address is: {0}", address);
            result = BluetoothErrorCodes.NoBluetoothRadio;
            return result;
        }
        
        _logger.Debug("RadioMode: " + _bluetoothRadio.Mode);

        _classicClient = new BluetoothClient();
        try
        {
            // Only the address and the service id from this endpoint are passed on to Connect.
            var endpoint = new BluetoothEndPoint(address, BluetoothService.SerialPort, 0);
            _classicClient.Connect(endpoint.Address, endpoint.Service);
            _logger.Debug("Connect successful for " + address);
            stream = _classicClient.GetStream();
        }
        catch (System.Net.Sockets.SocketException e)
        {
            result = BluetoothErrorCodes.ConnectFailed;
            _logger.Error(e, "Connect failed for " + address);
        }

        return result;
    }

    /// <summary>
    /// Keeps one LE stream open across calls. An existing stream for the same address that can
    /// still write is returned as is. A stream that cannot write, or one for a different address,
    /// is disconnected (waiting up to five seconds) and disposed before a new one is created.
    /// Initialization is waited on synchronously.
    /// </summary>
    private BluetoothErrorCodes OpenCommunicationLEInternal(string address, out Stream stream)
    {
        _logger.Debug("OpenCommunication for " + address);
        var result = BluetoothErrorCodes.NoError;
        stream = null;

        try
        {
            if (_currentLEStream != null)
            {
                // On Android, an address without colons is converted with the current stream's
                // ConvertBluetoothAddress before it is compared with the stream's stored address.
                if (OperatingSystem.IsAndroid() && !address.Contains(":"))
                {
                    address = _currentLEStream.ConvertBluetoothAddress(address);
                }

                if (_currentLEStream.BluetoothAddress == address)
                {
                    stream = _currentLEStream;
                    if (_currentLEStream.CanWrite == false)
                    {
                        _logger.Debug("OpenCommunication for " + address + " - existing stream has same address but cannot write");
                        // Wait(5000) limits the disconnect to five seconds. Disposal follows
                        // whether or not the disconnect finished.
                        _currentLEStream.DisconnectAsync().Wait(5000);
                        _currentLEStream.Dispose();
                        _currentLEStream = null;
                    }
                    else
                    {
                        _logger.Debug("OpenCommunication for " + address + " - existing stream has same address - all ok.");
                    }
                }
                else
                {
                    _logger.Debug("OpenCommunication for " + address + " - existing stream has different address: " + _currentLEStream.BluetoothAddress);
                    _currentLEStream.DisconnectAsync().Wait(5000);
                    _currentLEStream.Dispose();
                    _currentLEStream = null;
                }
            }

            if (_currentLEStream == null)
            {
                _currentLEStream = new CustomSerialBlutoothLEStream(address);
                // Blocks on the async initialization. Exceptions from it arrive wrapped and are
                // handled by the catch below.
                result = _currentLEStream.InitializeAsync().Result;
                if (result == BluetoothErrorCodes.NoError && _currentLEStream.CanWrite)
                {
                    stream = _currentLEStream;
                }
                else
                {
                    // A stream that reports NoError but cannot write still counts as
                    // ConnectFailed, so the caller never receives a stream it cannot write to.
                    if (result == BluetoothErrorCodes.NoError)
                    {
                        result = BluetoothErrorCodes.ConnectFailed;
                    }
                    _currentLEStream.Dispose();
                    _currentLEStream = null;
                    stream = null;
                }
            }
        }
        catch (Exception e)
        {
            // Any exception during reuse or setup, including one from InitializeAsync, is reported
            // as ConnectFailed.
            result = BluetoothErrorCodes.ConnectFailed;
            _logger.Error(e, "Connect failed for " + address);
        }

        return result;
    }
        
    /// <summary>
    /// Closes only the Classic client and then pauses 500 ms. The LE stream is left open so the
    /// next OpenCommunication can reuse it.
    /// </summary>
    public void CloseCommunication()
    {
        _logger.Debug($"CloseCommunication {this.GetHashCode()}...");

        if (_classicClient is not null)
        {
            _classicClient.Close();
            Thread.Sleep(500);
        }

        _logger.Debug($"CloseCommunication {this.GetHashCode()} FINISHED");
    }

    /// <summary>
    /// The default radio, or null when there is none: on Linux without BlueZ the library throws
    /// instead of returning null.
    /// </summary>
    private static BluetoothRadio DefaultRadio
    {
        get
        {
            try
            {
                return BluetoothRadio.Default;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Looks up the radio lazily. Returns false only when no radio can be found. A powered-off
    /// radio is logged, but the property still returns true.
    /// </summary>
    public bool IsBluetoothAvailable
    {
        get
        {
            if (_bluetoothRadio == null)
            {
                _bluetoothRadio = DefaultRadio;
            }

            if (_bluetoothRadio == null)
            {
                _logger.Warn("No Bluetooth radio found!");
               return false;
            }
            else
            {
                switch (_bluetoothRadio.Mode)
                {
                    case RadioMode.PowerOff:
                       _logger.Info("Bluetooth powered off!");
                        return true;
                default:
                        return true;
                }
            }
        }
    }        
}
