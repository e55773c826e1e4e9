// Device behaviour of the GlBus stand-in (see GlBusDevice.cs): what a probe and an NMA 9 measuring
// unit answer, computed from the values and measurements they hold.
namespace GlBusDevice;

/// <summary>
/// A SINC / NMG-D-K2 probe holding eight current values (acceleration X, Y, Z, temperature, magnetic
/// field X, Y, Z, voltage). Request 18 with a channel mask is answered with the mask of the channels
/// it has, the status byte (0: all good), the filter byte and one float per channel in mask order.
/// </summary>
public class SincProbe(string portName, ushort address, byte family, byte major, byte minor, byte patch)
    : GlBusDevice(portName, address, family, major, minor, patch)
{
    public float[] Values { get; } = new float[8];

    protected override byte[]? Answer(byte control, byte[] data)
    {
        if (control != 18 || data.Length != 1)
            return null;
        var answer = new List<byte> { data[0], 0, 0 };
        for (int channel = 0; channel < 8; channel++)
            if ((data[0] & (1 << channel)) != 0)
                answer.AddRange(BitConverter.GetBytes(Values[channel]));
        return [.. answer];
    }
}

/// <summary>One stored measurement of an NMA 9 as the unit keeps it: raw bytes and 16-bit values.</summary>
public class Nma9Measurement
{
    public DateTime Time;
    public byte ProbeType;
    public byte Sequence;
    public string Name = "";
    public byte Number1;
    public byte Number2;
    public byte ProbeLengthDm;
    public ushort DepthDm;
    public byte Status;
    public short Control1;
    public short Control2;
    /// <summary>Rows of depth (dm) and one raw value per probe channel.</summary>
    public List<(ushort DepthDm, short[] Raw)> Rows = [];
}

/// <summary>
/// An NMA 9 measuring unit: request 16 answers the number of stored measurements and the free
/// memory, request 18 the 29-byte header of measurement n (1-based), request 19 its rows.
/// </summary>
public class Nma9(string portName, ushort address, byte major, byte minor, byte patch)
    : GlBusDevice(portName, address, 3, major, minor, patch)
{
    public List<Nma9Measurement> Measurements { get; } = [];
    public float FreeMemory { get; set; } = 100f;

    protected override byte[]? Answer(byte control, byte[] data)
    {
        switch (control)
        {
            case 16:
                return [(byte)Measurements.Count, .. BitConverter.GetBytes(FreeMemory), 0];
            case 18 when data.Length == 1 && data[0] >= 1 && data[0] <= Measurements.Count:
            {
                var m = Measurements[data[0] - 1];
                var header = new byte[29];
                (header[0], header[1], header[2]) = ((byte)m.Time.Day, (byte)m.Time.Month, (byte)(m.Time.Year - 2000));
                (header[3], header[4], header[5]) = ((byte)m.Time.Hour, (byte)m.Time.Minute, (byte)m.Time.Second);
                (header[6], header[7]) = (m.ProbeType, m.Sequence);
                System.Text.Encoding.ASCII.GetBytes(m.Name, 0, 3, header, 8);
                (header[11], header[12], header[13]) = (m.Number1, m.Number2, m.ProbeLengthDm);
                BigEndian(m.DepthDm).CopyTo(header, 14);
                header[24] = m.Status;
                BigEndian(m.Control2).CopyTo(header, 25);
                BigEndian(m.Control1).CopyTo(header, 27);
                return header;
            }
            case 19 when data.Length == 1 && data[0] >= 1 && data[0] <= Measurements.Count:
                return [.. Measurements[data[0] - 1].Rows.SelectMany(r => BigEndian(r.DepthDm).Concat(r.Raw.SelectMany(v => BigEndian(v))))];
            default:
                return null;
        }
    }
}
