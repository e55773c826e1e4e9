// Stand-in for a GlBus device at the far end of a serial line (here one end of a pseudo-terminal
// pair), since no real probe or measuring unit is attached to this machine. It reads the master's
// frames (short: 0x10, address hi/lo, control field, CRC hi/lo; long: 0x68 'h', address hi/lo,
// control field, length hi/lo, data, CRC hi/lo; CRC-16 reflected 0xA001 from 0xFFFF over start
// byte to data), and answers the frames sent to its address with a long slave frame (0x69 'i')
// built from its own state: the version request (control field 0xFF) here, the value requests in
// the device classes below.
using System.IO.Ports;

namespace GlBusDevice;

public abstract class GlBusDevice : IDisposable
{
    private readonly SerialPort _port;
    private readonly Thread _thread;
    private volatile bool _stop;

    public ushort Address { get; }
    public byte Family { get; }
    public byte[] Version { get; }

    protected GlBusDevice(string portName, ushort address, byte family, byte major, byte minor, byte patch)
    {
        Address = address;
        Family = family;
        Version = [major, minor, patch];
        _port = new SerialPort(portName, 38400) { ReadTimeout = 100 };
        _port.Open();
        _thread = new Thread(Run) { IsBackground = true };
        _thread.Start();
    }

    /// <summary>The data of the answer to a request, or null for a request the device does not know.</summary>
    protected abstract byte[]? Answer(byte control, byte[] data);

    private void Run()
    {
        while (!_stop)
        {
            try
            {
                int start = _port.ReadByte();
                if (start != 0x10 && start != 'h')
                    continue;
                byte[] head = Read(start == 0x10 ? 3 : 5);
                byte[] data = start == 0x10 ? [] : Read((head[3] << 8) + head[4]);
                byte[] crc = Read(2);
                byte[] frame = [(byte)start, .. head, .. data];
                ushort address = (ushort)((head[0] << 8) + head[1]);
                if (((crc[0] << 8) + crc[1]) != Crc(frame) || address != Address)
                    continue;
                byte[]? answer = head[2] == 0xFF
                    ? [Family, Version[0], (byte)((Version[1] << 4) | Version[2])]
                    : Answer(head[2], data);
                if (answer != null)
                    Send(head[2], answer);
            }
            catch (Exception)
            {
                // A time-out while idle, or the line closing when the device is disposed.
            }

        }
    }

    private byte[] Read(int count)
    {
        var bytes = new byte[count];
        for (int i = 0; i < count; i++)
        {
            int b;
            while ((b = TryRead()) < 0)
            {
                if (_stop) throw new OperationCanceledException();
            }
            bytes[i] = (byte)b;
        }
        return bytes;
    }

    private int TryRead()
    {
        try
        {
            return _port.ReadByte();
        }
        catch (TimeoutException)
        {
            return -1;
        }
    }

    private void Send(byte control, byte[] data)
    {
        byte[] frame = [(byte)'i', (byte)(Address >> 8), (byte)Address, control, (byte)(data.Length >> 8), (byte)data.Length, .. data];
        ushort crc = Crc(frame);
        byte[] all = [.. frame, (byte)(crc >> 8), (byte)crc];
        _port.Write(all, 0, all.Length);
    }

    public static ushort Crc(IEnumerable<byte> bytes)
    {
        uint crc = 0xFFFF;
        foreach (byte b in bytes)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
        }
        return (ushort)crc;
    }

    /// <summary>Big-endian 16-bit value, as the device sends depths and raw values.</summary>
    protected static byte[] BigEndian(int value) => [(byte)(value >> 8), (byte)value];

    public void Dispose()
    {
        _stop = true;
        _thread.Join();
        _port.Close();
    }
}
