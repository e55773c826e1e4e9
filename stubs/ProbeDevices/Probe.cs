// Stand-in for the probes at the far end of a serial cable, since no real probe is attached to
// this machine: the base class of the stand-in probes, which answer the drivers' requests from what
// they receive.
namespace ProbeDevices;

/// <summary>
/// A stand-in probe: reads what the host sends on its end of the line and answers each complete
/// request. Requests it does not understand stay unanswered, as on a real bus.
/// </summary>
public abstract class Probe
{
    private readonly List<byte> _received = new();
    private readonly Stream _line;
    private readonly Thread _thread;

    protected Probe(Stream line)
    {
        _line = line;
        _thread = new Thread(Run) { IsBackground = true };
        _thread.Start();
    }

    /// <summary>Answers the first request in received (removing what it used); false while incomplete.</summary>
    protected abstract bool Answer(List<byte> received);

    protected void Send(byte[] data)
    {
        _line.Write(data);
        _line.Flush();
    }

    private void Run()
    {
        var buf = new byte[256];
        try
        {
            int n;
            while ((n = _line.Read(buf, 0, buf.Length)) > 0)
            {
                _received.AddRange(buf.Take(n));
                while (_received.Count > 0 && Answer(_received)) { }
            }
        }
        catch (IOException)
        {
            // line closed
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
