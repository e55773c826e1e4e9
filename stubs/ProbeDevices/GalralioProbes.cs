// Stand-in for a GALRALIO-HPG probe at the far end of a serial line, since no real probe is
// attached to this machine: the first-generation probe that answers the ASCII "Q" reading, and the
// probe on the bus.
using System.Text;

namespace ProbeDevices;

/// <summary>
/// Stand-in for a first-generation GALRALIO-HPG probe: it does not speak the bus, and answers the
/// line "Q" with one field per channel, the letters A to D each followed by the signed value with
/// five digits, e.g. "A+0.1234B-0.0056".
/// </summary>
public class GalralioAsciiProbe : Probe
{
    private readonly (double Wert, int Nachkommastellen)[] _kanaele;

    public GalralioAsciiProbe(Stream line, params (double Wert, int Nachkommastellen)[] kanaele) : base(line)
    {
        _kanaele = kanaele;
    }

    protected override bool Answer(List<byte> received)
    {
        int end = received.IndexOf((byte)'\r');
        if (end < 0) return false;
        bool abfrage = end > 0 && received[end - 1] == (byte)'Q';
        received.RemoveRange(0, end + 1);
        if (!abfrage) return true;

        var answer = new StringBuilder();
        for (int i = 0; i < _kanaele.Length; i++)
        {
            var (wert, stellen) = _kanaele[i];
            var ziffern = Math.Abs((long)Math.Round(wert * Math.Pow(10, stellen))).ToString("D5");
            if (stellen > 0) ziffern = ziffern.Insert(5 - stellen, ".");
            answer.Append((char)('A' + i)).Append(wert < 0 ? '-' : '+').Append(ziffern);
        }
        Send(Encoding.ASCII.GetBytes(answer + "\r"));
        return true;
    }
}

/// <summary>
/// Stand-in for a GALRALIO probe on the bus at address 1 (GlBus: short frame 0x10, long frame
/// 0x68, answers as long frame 0x69; CRC-16 reflected 0xA001, start 0xFFFF, high byte first).
/// Control 0xFF answers family and version 1.2.3, control 29 the variant bits, control 18 with a
/// channel mask the masked channels it has: the answered mask, then one 4-byte float per channel.
/// </summary>
public class GalralioBusProbe : Probe
{
    private const int Adresse = 1;
    private readonly byte _familie;
    private readonly byte _variante;
    private readonly SortedDictionary<int, float> _kanaele;

    public GalralioBusProbe(Stream line, byte familie, byte variante, SortedDictionary<int, float> kanaele) : base(line)
    {
        _familie = familie;
        _variante = variante;
        _kanaele = kanaele;
    }

    protected override bool Answer(List<byte> received)
    {
        if (received[0] != 0x10 && received[0] != 0x68)
        {
            received.RemoveAt(0);
            return true;
        }
        int laenge = 6;
        if (received[0] == 0x68)
        {
            if (received.Count < 6) return false;
            laenge = 8 + (received[4] << 8 | received[5]);
        }
        if (received.Count < laenge) return false;

        var frame = received.GetRange(0, laenge);
        if (GlBusDevice.GlBusDevice.Crc(frame.Take(laenge - 2)) != (frame[laenge - 2] << 8 | frame[laenge - 1]))
        {
            received.RemoveAt(0);
            return true;
        }
        received.RemoveRange(0, laenge);
        if ((frame[1] << 8 | frame[2]) != Adresse) return true;

        byte steuerung = frame[3];
        switch (steuerung)
        {
            case 0xFF:
                Reply(steuerung, [_familie, 0x01, 0x23]);
                break;
            case 29:
                Reply(steuerung, [_variante]);
                break;
            case 18 when laenge > 8:
                var maske = _kanaele.Keys.Where(bit => (frame[6] & (1 << bit)) != 0).ToList();
                var daten = new List<byte> { (byte)maske.Sum(bit => 1 << bit) };
                foreach (var bit in maske)
                    daten.AddRange(BitConverter.GetBytes(_kanaele[bit]));
                Reply(steuerung, daten.ToArray());
                break;
        }
        return true;
    }

    private void Reply(byte steuerung, byte[] daten)
    {
        var frame = new List<byte> { 0x69, 0, Adresse, steuerung, (byte)(daten.Length >> 8), (byte)daten.Length };
        frame.AddRange(daten);
        ushort crc = GlBusDevice.GlBusDevice.Crc(frame);
        frame.Add((byte)(crc >> 8));
        frame.Add((byte)crc);
        Send(frame.ToArray());
    }
}
