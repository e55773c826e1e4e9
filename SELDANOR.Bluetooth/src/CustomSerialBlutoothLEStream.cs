/*
 * Presents a Bluetooth LE GATT serial service as a Stream. InitializeAsync connects to the
 * device's GATT server and looks up the service and its notify and write characteristics, trying
 * each step up to four times, then subscribes to notifications. ValueReceived appends each
 * incoming notification value to an in-memory buffer at a write position, and Read and ReadByte
 * consume from a separate read position; both sides share one lock. Writes go straight to the
 * write characteristic and block for up to WriteTimeout. The buffer exists only after
 * InitializeAsync succeeds, and a disconnect handler reconnects and fetches the service and
 * characteristics again.
 */
using InTheHand.Bluetooth;
using NLog;

namespace SELDANOR.Bluetooth;

/// <summary>
/// Use a bidirectional GATT service for communication.
/// With sending Data via GATT service the maximum amount of data that can be transmitted is 20 bytes at a time.
/// </summary>
public class CustomSerialBlutoothLEStream : Stream
{
    /// <summary>
    /// 6e400001-b5a3-f393-e0a9-e50e24dcca9e
    /// </summary>
    public static Guid GattServiceGuid = Guid.Parse("{6e400001-b5a3-f393-e0a9-e50e24dcca9e}");

    /// <summary>
    /// 6e400002-b5a3-f393-e0a9-e50e24dcca9e
    /// </summary>
    public static Guid GattCharacteristicWriteGuid = Guid.Parse("{6e400002-b5a3-f393-e0a9-e50e24dcca9e}");

    /// <summary>
    /// 6e400003-b5a3-f393-e0a9-e50e24dcca9e
    /// </summary>
    public static Guid GattCharacteristicNotifyGuid = Guid.Parse("{6e400003-b5a3-f393-e0a9-e50e24dcca9e}");

    /// <summary>
    /// Access LOCK
    /// </summary>
    private readonly object _accessLock = new object();
    /// <summary>
    /// _innerStream buffers the received bytes. _writePosition marks the end of the received data
    /// and _readPosition marks the next unread byte, so the bytes between the two positions are
    /// unread. Read and ReadByte never move _readPosition past _writePosition.
    /// </summary>
    private MemoryStream? _innerStream;
    private long _readPosition;
    private long _writePosition;
    private InTheHand.Bluetooth.BluetoothDevice? _device;
    private GattService? _serialService;
    private GattCharacteristic? _notifyCharacteristic;
    private GattCharacteristic? _writeCharacteristic;


    /// <summary>
    /// Holds the id passed to FromIdAsync: the address as given, or, on Android, the
    /// colon-separated form when the input had no colons.
    /// </summary>
    public string BluetoothAddress { get; private set; }

    /// <summary>
    /// Converts e.g. 1234567890AC into 12:34:56:78:90:AC
    /// </summary>
    public string ConvertBluetoothAddress(string input)
    {
        string returnValue = "";
        // Copies the input two characters at a time and puts a colon between pairs. For
        // "1234567890AC" (12 characters) i runs 0, 2, … 10 and a colon follows every pair while i
        // < 10, giving six pairs and five colons. An empty input returns "". An odd length makes
        // the last Substring run past the end and throw ArgumentOutOfRangeException.
        for (int i = 0; i < input.Length; i += 2)
        {
            returnValue += input.Substring(i, 2);
            // add a ":" if not at the end
            if (i < input.Length - 2)
                returnValue += ":";
        }

        return returnValue;
    }

    private readonly Logger _logger = LogManager.GetLogger("CustomSerialBlutoothLEStream");

    private readonly string _logPrefix = string.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="bluetoothAddress">The bluetooth address.</param>
    public CustomSerialBlutoothLEStream(string bluetoothAddress)
    {
        _logPrefix = $"BLE Stream for {bluetoothAddress}";
        // An address that already contains ':' is kept on every platform. Only an Android address
        // without colons is converted.
        if (!OperatingSystem.IsAndroid() || bluetoothAddress.Contains(':'))
        {
            BluetoothAddress = bluetoothAddress;
        }
        else // Android forces another address format for LE devices
        {
#pragma warning disable CA1416
            BluetoothAddress = ConvertBluetoothAddress(bluetoothAddress);
#pragma warning restore CA1416
        }
    }

    //https://developer.android.com/guide/topics/connectivity/bluetooth/connect-gatt-server
    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <returns></returns>
    public async Task<BluetoothErrorCodes> InitializeAsync()
    {
        // A null device ends initialization with DeviceNotFound before any GATT work.
        _device = await InTheHand.Bluetooth.BluetoothDevice.FromIdAsync(BluetoothAddress);

        if (_device == null)
        {
            _logger.Error($"{_logPrefix} Init failed. BT device is null");
            return BluetoothErrorCodes.DeviceNotFound;
        }
        int connectToGattCounter = 0;
        // Makes up to four ConnectAsync attempts and pauses 100 ms after each one that leaves the
        // server disconnected, so a device that never connects costs four attempts and four
        // pauses.
        while (!_device.Gatt.IsConnected && connectToGattCounter < 4)
        {
            connectToGattCounter++;
            _logger.Debug($"{_logPrefix} Connecting to GATT server. Try #{connectToGattCounter}");
            await _device.Gatt.ConnectAsync();
            if (!_device.Gatt.IsConnected)
                await Task.Delay(100);
        }

        if (!_device.Gatt.IsConnected)
        {
            _logger.Error($"{_logPrefix} Init failed. GATT server is not connected");
            return BluetoothErrorCodes.ConnectToGattServerFailed;
        }
        // The disconnect handler is attached only once a connection exists. DisconnectAsync
        // removes it again.
        _device.GattServerDisconnected += GattServerDisconnected;

        int initSerialServiceCounter = 0;
        // Uses the same four-try pattern. The loop runs only while the field is null, so a service
        // already held from an earlier call is reused without a lookup.
        while (_serialService == null && initSerialServiceCounter < 4)
        {
            initSerialServiceCounter++;
            _logger.Debug($"{_logPrefix} Connect GATT Service for serial communication. Try #{initSerialServiceCounter}");
            _serialService = await _device.Gatt.GetPrimaryServiceAsync(BluetoothUuid.FromGuid(GattServiceGuid));
            if (_serialService == null)
                await Task.Delay(100);
        }

        if (_serialService == null)
        {
            _logger.Error($"{_logPrefix} GATT Service for serial communication is null.");
            return BluetoothErrorCodes.ConnectGattSerialServiceFailed;
        }

        int initGattCharReadingCounter = 0;
        while (_notifyCharacteristic == null && initGattCharReadingCounter < 4)
        {
            initGattCharReadingCounter++;
            _logger.Debug($"{_logPrefix} Connect GATT Characteristic for reading. Try #{initGattCharReadingCounter}");

            _notifyCharacteristic = _serialService.GetCharacteristicAsync(BluetoothUuid.FromGuid(GattCharacteristicNotifyGuid)).Result;
            if (_notifyCharacteristic == null)
                await Task.Delay(100);
        }

        if (_notifyCharacteristic == null)
        {
            _logger.Error($"{_logPrefix} Init failed. GATT Characteristic for reading is null.");
            return BluetoothErrorCodes.ConnectGattSerialServiceReadingFailed;
        }
        // Only a characteristic with the Notify flag can feed the buffer. The handler is attached
        // before StartNotificationsAsync so the first notification already reaches ValueReceived.
        if ((_notifyCharacteristic.Properties & GattCharacteristicProperties.Notify) != 0) // check if we can read data
        {
            _notifyCharacteristic.CharacteristicValueChanged += ValueReceived;
            await _notifyCharacteristic.StartNotificationsAsync();
            _logger.Debug($"{_logPrefix} Started notifications.");
        }
        else
        {
            _logger.Error($"{_logPrefix} Init failed. GATT Characteristic for reading has not type 'Notify'.");
            return BluetoothErrorCodes.ConnectGattSerialServiceReadingNotifyMissing;
        }

        int initGattCharWritingCounter = 0;
        while (_writeCharacteristic == null && initGattCharWritingCounter < 4)
        {
            initGattCharWritingCounter++;
            _logger.Debug($"{_logPrefix} Connect GATT Characteristic for writing. Try #{initGattCharWritingCounter}");
            _writeCharacteristic = await _serialService.GetCharacteristicAsync(BluetoothUuid.FromGuid(GattCharacteristicWriteGuid));
            if (_writeCharacteristic == null)
                await Task.Delay(100);
        }

        if (_writeCharacteristic == null)
        {
            _logger.Error($"{_logPrefix} Init failed. GATT Characteristic for writing is null.");
            return BluetoothErrorCodes.ConnectGattSerialServiceWritingFailed;
        }
        // Every write goes through WriteValueWithResponseAsync, so the characteristic must report
        // the Write property.
        if ((_writeCharacteristic.Properties & GattCharacteristicProperties.Write) == 0) // check if we can send data
        {
            _logger.Error($"{_logPrefix} Init failed. GATT Characteristic for writing has not type 'Write'.");
            return BluetoothErrorCodes.ConnectGattSerialServiceWritingWritePropertyMissing;
        }
        // The buffer is created only after every check has passed. Until then ValueReceived logs
        // an error and drops any data, and Read and ReadByte throw.
        _innerStream = new MemoryStream();

        _logger.Debug($"{_logPrefix} Init successful.");
        return BluetoothErrorCodes.NoError;
    }

    /// <summary>
    /// Reports true only when all four GATT objects are present and the server is connected.
    /// CanRead and CanWrite both depend on this.
    /// </summary>
    public bool Connected
    {
        get
        {                                                                         
            if(_device == null)
            {                                                                     
                return false;                                                     
            }                                                                     
            if(_serialService == null)
            {
                return false;
            }
            if(_notifyCharacteristic == null)
            {
                return false;
            }
            if(_writeCharacteristic == null)
            {
                return false;
            }
            return _device.Gatt.IsConnected;                                      
        }
    }

    private void GattServerDisconnected(object? sender, EventArgs e)
    {
        if (_device == null)
        {
            _logger.Error($"{_logPrefix} GATT server disconnected. Device is null.");
            return;
        }
        _logger.Warn($"{_logPrefix} GATT server disconnected. Trying to reconnect.");
        // Runs in the event callback and blocks that thread until the reconnect attempt finishes;
        // services and characteristics are fetched again and notifications restarted afterwards.
        _device.Gatt.ConnectAsync().Wait();
        if (!_device.Gatt.IsConnected)
        {
            _logger.Error($"{_logPrefix} GATT server disconnected. Reconnect failed.");
            return;
        }
        _logger.Info($"{_logPrefix} GATT reconnected.");
        // The old characteristic is unsubscribed before it is replaced, so only the newly fetched
        // one delivers values afterwards. If the reconnect fails, the method returns earlier and
        // the old objects stay in place.
        if (_notifyCharacteristic != null)
            _notifyCharacteristic.CharacteristicValueChanged -= ValueReceived;
        // If the service lookup returns null, both characteristics become null through ?. and
        // Connected then reports false.
        _serialService = _device.Gatt.GetPrimaryServiceAsync(BluetoothUuid.FromGuid(GattServiceGuid)).Result;
        _notifyCharacteristic = _serialService?.GetCharacteristicAsync(BluetoothUuid.FromGuid(GattCharacteristicNotifyGuid)).Result;
        _writeCharacteristic = _serialService?.GetCharacteristicAsync(BluetoothUuid.FromGuid(GattCharacteristicWriteGuid)).Result;
        if (_notifyCharacteristic != null)
        {
            _notifyCharacteristic.CharacteristicValueChanged += ValueReceived;
            _notifyCharacteristic.StartNotificationsAsync().Wait();
        }
    }

    public async Task DisconnectAsync()
    {
        // Tears down in order: notifications stop first, then the fields are cleared. A second
        // call does nothing because every field is already null. The buffer is left alone, and
        // only Dispose releases it.
        if (_notifyCharacteristic != null)
        {
            _notifyCharacteristic.CharacteristicValueChanged -= ValueReceived;
            _logger.Debug("Disconnect " + _logPrefix + " Stopping notifications...");
            await _notifyCharacteristic.StopNotificationsAsync();
            _logger.Debug("Disconnect " + _logPrefix + " Stopped notifications.");
            _notifyCharacteristic = null;
            _logger.Debug("Disconnect " + _logPrefix + " _notifyCharacteristic is null");
        }
        if (_serialService != null)
        {
            _serialService = null;
            _logger.Debug("Disconnect " + _logPrefix + " _serialService is null");
        }
        if (_writeCharacteristic != null)
        {
            _writeCharacteristic = null;
            _logger.Debug("Disconnect " + _logPrefix + " _writeCharacteristic is null");
        }                         
        if (_device != null)
        {
            // The disconnect handler is removed before Gatt.Disconnect, so a disconnect caused
            // here does not start the reconnect logic in GattServerDisconnected.
            _device.GattServerDisconnected -= GattServerDisconnected;
            if (_device.Gatt != null)
            {
                if (_device.Gatt.IsConnected)
                {
                    _logger.Info("Disconnect " + _logPrefix + " disconnecting GATT...");
                    _device.Gatt.Disconnect();
                    _logger.Info("Disconnect " + _logPrefix + " GATT disconnected.");
                }
            }
            _device = null;
            _logger.Debug("Disconnect " + _logPrefix + " _device is null");
        }
    }

    protected override void Dispose(bool disposing)
    {
        _logger.Debug($"{_logPrefix} Dispose");
        // Waits at most five seconds for the teardown. After that, disposal continues whether or
        // not DisconnectAsync has finished.
        DisconnectAsync().Wait(5_000);

        base.Dispose(disposing);

        _innerStream?.Dispose();
    }

    public override void Flush()
    {
        if (_innerStream == null)
        {
            _logger.Error($"{_logPrefix} Flush - inner stream is null.");
            return;
        }
        // Resetting both positions to zero discards any unread bytes, and the next notification
        // overwrites the buffer from offset 0. The buffer's Length does not shrink.
        lock (_accessLock)
        {
            _logger.Debug($"{_logPrefix} Flush");
            _innerStream.Flush();
            _innerStream.Position = 0;
            _readPosition = 0;
            _writePosition = 0;
        }
    }

    //https://developer.android.com/guide/topics/connectivity/bluetooth/transfer-data?hl=de
    private void ValueReceived(object? sender, GattCharacteristicValueChangedEventArgs e)
    {
        if (_innerStream == null)
        {
            _logger.Error($"{_logPrefix} received data - inner stream is null.");
            return;
        }

        byte[]? data = e.Value;

        if (data != null)
        {
            string value = "Data in:";
            for (int i = 0; i < data.Length; i++)
            {
                value += $" {data[i]} ";
            }

            lock (_accessLock)
            {
                // The shared buffer's Position is set explicitly because reads move it too. The
                // new bytes land right after the previous notification, and _writePosition
                // advances by data.Length.
                _innerStream.Position = _writePosition;
                _innerStream.Write(data, 0, data.Length);
                _writePosition = _innerStream.Position;
            }
        }
    }

    public override int ReadByte()
    {
        if (_innerStream == null)
        {
            _logger.Error($"{_logPrefix} ReadByte - inner stream is null.");
            throw new NullReferenceException($"{_logPrefix} ReadByte - inner stream is null.");
        }
        // This empty check runs before the lock is taken, so nothing unread means an exception
        // instead of a zero-byte result.
        if (_readPosition >= _writePosition)
        {
            throw new Exception("Reading too fast!");       // hier darf es nicht einfach 0 zuruück geben
        }

        lock (_accessLock)
        {
            _innerStream.Position = _readPosition;
            int result = _innerStream.ReadByte();
            _readPosition = _innerStream.Position;
            return result;
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (_innerStream == null)
        {
            _logger.Error($"{_logPrefix} Read - inner stream is null.");
            throw new NullReferenceException($"{_logPrefix} Read - inner stream is null.");
        }
        if (_readPosition >= _writePosition)
        {
            throw new Exception("Reading too fast!");       // hier darf es nicht einfach 0 zuruück geben
        }
        // Clamps the request to the unread bytes. With _readPosition = 10 and _writePosition = 15,
        // a count of 8 becomes 5. A count of exactly 5 also enters this branch and logs, but stays
        // 5.
        if (_readPosition + count >= _writePosition)
        {
            count = (int)(_writePosition - _readPosition);
            _logger.Info($"{_logPrefix} Can only read {count} bytes");
        }

        lock (_accessLock)
        {
            _innerStream.Position = _readPosition;
            int result = _innerStream.Read(buffer, offset, count);
            _readPosition = _innerStream.Position;
            return result;
        }
    }

    /// <summary>
    /// Seeking is unsupported because the read and write positions are kept in their own fields
    /// rather than in Position.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin)
        => throw new NotSupportedException();

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        // A null buffer is ignored. Otherwise count bytes starting at offset are copied and sent
        // in a single characteristic write, blocking for up to WriteTimeout milliseconds. When
        // CanWrite is false the bytes are only logged.
        if (buffer != null)
        {
            string value = "Data out:";
            byte[] dataToSend = new byte[count];
            for (int i = 0; i < count; i++)
            {
                dataToSend[i] = buffer[i + offset];
                value += $" {dataToSend[i]} ";
            }

            if (CanWrite)
            {
                _logger.Debug($"{_logPrefix} writing data: {dataToSend.Length} bytes: {value}");
                _writeCharacteristic.WriteValueWithResponseAsync(dataToSend).Wait(WriteTimeout);

            }
            else
                _logger.Error($"{_logPrefix} writing data failed: {dataToSend.Length} bytes: {value}");

        }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        // This is the synchronous counterpart of WriteAsync with the same copy, the same single
        // write and the same WriteTimeout wait.
        if (buffer != null)
        {
            string value = "Data out:";
            byte[] dataToSend = new byte[count];
            for (int i = 0; i < count; i++)
            {
                dataToSend[i] = buffer[i + offset];
                value += $" {dataToSend[i]} ";
            }

            if (CanWrite)
            {
                _logger.Debug($"{_logPrefix} writing data: {dataToSend.Length} bytes: {value}");
                _writeCharacteristic.WriteValueWithResponseAsync(dataToSend).Wait(WriteTimeout);
            }
            else
                _logger.Error($"{_logPrefix} writing data failed: {dataToSend.Length} bytes: {value}");


        }

    }

    public override void WriteByte(byte value)
    {
        // The byte is sent as a one-element array through the same write-with-response path as
        // Write.
        if (CanWrite)
        {
            _logger.Debug($"{_logPrefix} writing data: 1 byte: {value}");
            _writeCharacteristic.WriteValueWithResponseAsync(new byte[] { value }).Wait(WriteTimeout);
        }
        else
            _logger.Error($"{_logPrefix} writing data failed: 1 byte: {value}");
    }

    private int _readTimeout = 1000;
    public override int ReadTimeout
    {
        get => _readTimeout;
        set => _readTimeout = value;
    }

    private int _writeTimeout = 1000;
    /// <summary>
    /// Sets the number of milliseconds each write waits for the characteristic write to complete,
    /// 1000 by default.
    /// </summary>
    public override int WriteTimeout
    {
        get => _writeTimeout;
        set => _writeTimeout = value;
    }

    public override bool CanRead
    {
        get
        {
            // Requires both a live connection and a created buffer.
            if (!Connected)
            {
                return false;
            }
            return (_innerStream?.CanRead ?? false);
        }
    }

    public override bool CanSeek => false;
    public override bool CanWrite
    {
        get
        {
            // Depends only on the connection state. All three write methods check this before they
            // touch the write characteristic.
            if (!Connected)
            {
                return false;
            }
            return true;
        }
    }

    public override long Length
    {
        get
        {
            // Returns the buffer's total length, which counts every byte received since creation,
            // not the unread bytes. It throws NullReferenceException before InitializeAsync has
            // created the buffer.
            lock (_accessLock)
                return _innerStream!.Length;
        }
    }

    public override long Position
    {
        // Position is unsupported in both directions because reading and writing each keep their
        // own position.
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }
}
