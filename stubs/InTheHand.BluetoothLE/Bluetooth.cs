// Stand-in for the InTheHand.BluetoothLE package (namespace InTheHand.Bluetooth), which no registry
// here serves. It holds only the members the project calls. This machine has no Bluetooth LE
// stack: availability hands on to InTheHand.Net.Bluetooth's radio, scans find no device and a
// device looked up by its id is not found.
using InTheHand.Net.Bluetooth;

namespace InTheHand.Bluetooth;

public static class Bluetooth
{
    public static Task<bool> GetAvailabilityAsync()
    {
        try
        {
            return Task.FromResult(BluetoothRadio.Default != null);
        }
        catch (Exception)
        {
            return Task.FromResult(false);
        }
    }

    public static Task<BluetoothDevice> RequestDeviceAsync(RequestDeviceOptions options)
    {
        return Task.FromResult<BluetoothDevice>(null);
    }

    public static Task<IReadOnlyCollection<BluetoothDevice>> ScanForDevicesAsync(RequestDeviceOptions options, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyCollection<BluetoothDevice>>(Array.Empty<BluetoothDevice>());
    }
}

public sealed class RequestDeviceOptions
{
    public IList<BluetoothLEScanFilter> Filters { get; } = new List<BluetoothLEScanFilter>();

    public bool AcceptAllDevices { get; set; }
}

public sealed class BluetoothLEScanFilter
{
    public string NamePrefix { get; set; }

    public IList<BluetoothUuid> Services { get; } = new List<BluetoothUuid>();
}

public readonly record struct BluetoothUuid(Guid Value)
{
    public static BluetoothUuid FromGuid(Guid uuid) => new(uuid);

    // The 16-bit assigned numbers sit in the Bluetooth base UUID 0000xxxx-0000-1000-8000-00805F9B34FB.
    internal static BluetoothUuid FromShortId(ushort id) => new(new Guid(id, 0, 0x1000, 0x80, 0, 0, 0x80, 0x5F, 0x9B, 0x34, 0xFB));
}

public static class GattServiceUuids
{
    public static readonly BluetoothUuid GenericAccess = BluetoothUuid.FromShortId(0x1800);
    public static readonly BluetoothUuid Battery = BluetoothUuid.FromShortId(0x180F);
}

public static class GattCharacteristicUuids
{
    public static readonly BluetoothUuid DeviceName = BluetoothUuid.FromShortId(0x2A00);
    public static readonly BluetoothUuid BatteryLevel = BluetoothUuid.FromShortId(0x2A19);
}

public sealed class BluetoothDevice
{
    public string Id { get; init; }

    public string Name { get; init; }

    public RemoteGattServer Gatt { get; } = new();

    public event EventHandler GattServerDisconnected;

    /// <summary>No LE stack here, so no device is ever found.</summary>
    public static Task<BluetoothDevice> FromIdAsync(string id)
    {
        return Task.FromResult<BluetoothDevice>(null);
    }
}

public sealed class RemoteGattServer
{
    public bool IsConnected { get; private set; }

    /// <summary>
    /// In this stub ConnectAsync finishes without connecting, so IsConnected stays false, and
    /// service lookups give null. In the library, a successful connect sets IsConnected and
    /// services come from the device.
    /// </summary>
    public Task ConnectAsync() => Task.CompletedTask;

    public void Disconnect() => IsConnected = false;

    public Task<GattService> GetPrimaryServiceAsync(BluetoothUuid service) => Task.FromResult<GattService>(null);
}

public sealed class GattService
{
    public Task<GattCharacteristic> GetCharacteristicAsync(BluetoothUuid characteristic) => Task.FromResult<GattCharacteristic>(null);
}

[Flags]
public enum GattCharacteristicProperties
{
    None = 0,
    Read = 2,
    Write = 8,
    Notify = 16
}

public sealed class GattCharacteristic
{
    public GattCharacteristicProperties Properties { get; init; }

    public event EventHandler<GattCharacteristicValueChangedEventArgs> CharacteristicValueChanged;

    public Task StartNotificationsAsync() => Task.CompletedTask;

    public Task StopNotificationsAsync() => Task.CompletedTask;

    /// <summary>
    /// In this stub reads give an empty array, while writes and notification calls do nothing. In
    /// the library these calls exchange data with the device.
    /// </summary>
    public Task<byte[]> ReadValueAsync() => Task.FromResult(Array.Empty<byte>());

    public Task WriteValueWithResponseAsync(byte[] value) => Task.CompletedTask;
}

public sealed class GattCharacteristicValueChangedEventArgs : EventArgs
{
    public byte[] Value { get; init; }
}
