// Stand-in for a TORSATRA probe string at the far end of a serial line, since no real probe string
// is attached to this machine.
using System.Globalization;
using System.Text;

namespace ProbeDevices;

/// <summary>
/// Stand-in for a TORSATRA probe string (ASCII lines ending in CR). "#&lt;bus address hex&gt;?"
/// answers that controller's 36-character identification, "#&lt;bus address hex&gt;&lt;channel mask
/// hex&gt;" one signed six-character value per masked channel (bit 0 = channel 1). The external
/// Basis controllers (bus addresses 3 and 4) only answer while the supply (DTR) is on.
/// </summary>
public class TorsatraProbe : Probe
{
    private readonly Dictionary<int, (string Kennung, int[] Werte)> _controller = new();
    public volatile bool Versorgung;

    public TorsatraProbe(Stream line) : base(line)
    {
    }

    public void Controller(int busadresse, string kennung, params int[] werte)
    {
        _controller[busadresse] = (kennung, werte);
    }

    protected override bool Answer(List<byte> received)
    {
        int end = received.IndexOf((byte)'\r');
        if (end < 0) return false;
        var request = Encoding.ASCII.GetString(received.GetRange(0, end).ToArray());
        received.RemoveRange(0, end + 1);

        int start = request.LastIndexOf('#');
        if (start < 0 || request.Length < start + 3) return true;
        int adresse = Convert.ToInt32(request.Substring(start + 1, 1), 16);
        if (!_controller.TryGetValue(adresse, out var c) || (adresse is 3 or 4 && !Versorgung)) return true;

        var rest = request.Substring(start + 2);
        if (rest == "?")
        {
            Send(Encoding.ASCII.GetBytes(c.Kennung + "\r"));
        }
        else if (int.TryParse(rest, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int maske))
        {
            var answer = new StringBuilder();
            for (int i = 0; i < 4; i++)
                if ((maske & (1 << i)) != 0)
                    answer.Append(c.Werte[i].ToString("+00000;-00000"));
            Send(Encoding.ASCII.GetBytes(answer + "\r"));
        }
        return true;
    }
}
