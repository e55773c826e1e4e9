/*
 * Holds a snapshot of one Bluetooth device. The constructor copies the name, address,
 * authentication state and connection state from the library's device info, and ToString shows the
 * name.
 */
using System;
using InTheHand.Net;
using InTheHand.Net.Sockets;

namespace SELDANOR.Bluetooth;

public sealed class BluetoothDevice
{
    public string DeviceName { get; set; }

    public bool IsAuthenticated { get; set; }

    public bool IsConnected { get; set; }

    public BluetoothAddress DeviceAddress { get; set; }
    public DateTime LastSeen { get; set; }
    public DateTime LastUsed { get; set; }
    public bool Remembered { get; set; }

    public BluetoothDeviceInfo DeviceInfo { get; set; }

    /// <summary>
    /// If the argument is null, every property keeps its default. LastSeen, LastUsed and Remembered
    /// are not set here, so they start at their defaults in either case.
    /// </summary>
    public BluetoothDevice(BluetoothDeviceInfo deviceInfo)
    {
        if (deviceInfo != null)
        {
            DeviceInfo = deviceInfo;
            IsAuthenticated = deviceInfo.Authenticated;
            IsConnected = deviceInfo.Connected;
            DeviceName = deviceInfo.DeviceName;
            DeviceAddress = deviceInfo.DeviceAddress;
        }
    }

    public override string ToString()
    {
        return DeviceName;
    }
}
