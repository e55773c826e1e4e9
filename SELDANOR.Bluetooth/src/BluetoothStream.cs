/*
 * Adapts a Bluetooth byte stream to the BaseCommunication interface. Opening asks
 * IBluetoothManager for a stream using the stored address, variant and PIN, maps the returned
 * error code to a localized message and sets a 2000 ms read timeout. After that, writes and
 * single-byte reads go straight to that stream. FOpen keeps the connection from being opened
 * twice. The members for buffer counts, buffer items and line states throw NotSupportedException.
 */
using System;
using System.IO;
using InTheHand.Net;
using NLog;
using SELDANOR.Bluetooth.Resources;
using SELDANOR.SerialCommunication;

namespace SELDANOR.Bluetooth;

public class BluetoothStream : BaseCommunication, IDisposable
{
    private const short ReadTimeout = 2000;
    public Stream IoStream;
    public string BluetoothAddressString;
    public BluetoothVariants BluetoothVariant;

    private readonly IBluetoothManager _bluetoothManager;
    /// <summary>
    /// The PIN handed to the manager. The manager uses it for pairing requests when Classic
    /// connects keep failing.
    /// </summary>
    public string Pin { get; set; } = "4712";

    /// <summary>
    /// Passes null as the wait box to the base. The other two constructors leave the manager,
    /// address and variant unset.
    /// </summary>
    public BluetoothStream(IBluetoothManager bluetoothManager, string bluetoothAddress, BluetoothVariants variant) : this(null)
    {
        _bluetoothManager = bluetoothManager;
        this.BluetoothAddressString = bluetoothAddress;
        this.BluetoothVariant = variant;
    }

    public BluetoothStream(IWaitBox waitBox) : this(waitBox, null)
    {
    }

    public BluetoothStream(IWaitBox waitBox, ITimeProvider timeProvider) : base(waitBox, timeProvider)
    {
    }


    /// <summary>
    /// If already open, returns true without reconnecting. FOpen is set before connecting and reset
    /// on every failure path. The address is parsed only to check it; the original string is what
    /// goes to the manager.
    /// </summary>
    public override bool OpenCommunication(out string errorMessage)
    {
        errorMessage = "";

        if (!FOpen)
        {
            if (string.IsNullOrEmpty(BluetoothAddressString))
            {
                FOpen = false;
                errorMessage = Resources.Resources.NoBluetoothReelSelected;
                return false;
            }
            
            FOpen = true;

            IoStream = null;
            if (BluetoothAddress.TryParse(BluetoothAddressString, out var bluetoothAddress))
            {
                var result = _bluetoothManager.OpenCommunication(BluetoothAddressString, Pin, BluetoothVariant, out IoStream);
                switch (result)
                {
                    case BluetoothErrorCodes.NoBluetoothRadio:
                        errorMessage = Resources.Resources.NoBluetoothRadio;
                        break;
                    case BluetoothErrorCodes.ConnectFailed:
                        errorMessage = Resources.Resources.ConnectFailed;
                        break;
                    case BluetoothErrorCodes.NoError:
                        break;
                    case BluetoothErrorCodes.RadioModeIssue:
                    case BluetoothErrorCodes.NoBluetoothPermission:
                    case BluetoothErrorCodes.NoDoodlePerden:
                    case BluetoothErrorCodes.DeviceNotAvailable:
                    case BluetoothErrorCodes.ServiceNotFoundOnDevice:
                    case BluetoothErrorCodes.GattServiceNotAvailable:
                    default:
                        errorMessage = Resources.Resources.UnknownError;
                        break;
                }

                // A NoError result with a null stream is still treated as a failure.
                if (result != BluetoothErrorCodes.NoError || IoStream is null)
                {
                    FOpen = false;
                    return false;
                }

                // Sets the two-second limit that bounds each ReadByte call in GetByte.
                IoStream.ReadTimeout = ReadTimeout;
                FlushInBuffer();
                return true;
            }
            else
            {
                FOpen = false;
                errorMessage = Resources.Resources.InvalidBluetoothAddress;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Delegates to the manager, which closes only a Classic client. IoStream itself is not
    /// disposed here.
    /// </summary>
    public override bool CloseCommunication()
    {
        if (FOpen)
        {
            this._bluetoothManager.CloseCommunication();
            FOpen = false;
            return true;
        }
        return true;
    }

    public override void FlushInBuffer()
    {
        IoStream.Flush();
    }

    public override void FlushOutBuffer()
    {
        IoStream.Flush();
    }

    public override bool BytesOut(byte[] buffer, int offset, int length)
    {
        IoStream.Write(buffer, offset, length);
        return true;
    }

    public override bool ByteReady()
    {
        throw new System.NotSupportedException();
    }

    public override int InBufferCount()
    {
        throw new System.NotSupportedException();
    }

    public override bool GetBufferItem(out BufferItem bi)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Returns false at end of stream, when the stream can't read, or when the read throws any
    /// exception.
    /// </summary>
    public override bool GetByte(out byte b)
    {
        b = 0;
        try
        {
            if (IoStream.CanRead)
            {
                var value = IoStream.ReadByte();
                if (value < 0)
                {
                    return false;
                }
                b = (byte)value;
                return true;
            }
        }
        catch (Exception)
        {
        }
        return false;
    }

    public override bool DCD
    {
        get { throw new System.NotSupportedException(); }
    }

    public override bool CTS
    {
        get { throw new System.NotSupportedException(); }
    }

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// IoStream is set to null after disposal, so a second call does nothing. The manager's
    /// connection is not closed here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (IoStream != null)
            {
                IoStream.Dispose();
                IoStream = null;
            }
        }
    }

    #endregion
}
