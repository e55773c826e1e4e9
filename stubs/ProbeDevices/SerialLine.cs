// Stand-in for the serial cable between a driver and its probe, since no serial port with a probe
// is attached to this machine: a socat pseudo-terminal pair.
using System.Diagnostics;

namespace ProbeDevices;

/// <summary>
/// Stand-in for a serial cable: a socat pseudo-terminal pair. The host end is linked at HostPath,
/// the probe end is opened as a stream that a stand-in probe reads and writes.
/// </summary>
public sealed class SerialLine : IDisposable
{
    private readonly Process _socat;
    private readonly string[] _links;
    public readonly FileStream ProbeEnd;

    public SerialLine(string hostPath)
    {
        var probePath = hostPath + ".probe";
        _links = [hostPath, probePath];
        Array.ForEach(_links, File.Delete);
        _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={hostPath} pty,raw,echo=0,link={probePath}")
            { RedirectStandardError = true });
        var until = DateTime.Now.AddSeconds(10);
        while (!(File.Exists(hostPath) && File.Exists(probePath)) && DateTime.Now < until)
            Thread.Sleep(20);
        ProbeEnd = new FileStream(probePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
    }

    public void Dispose()
    {
        _socat.Kill();
        _socat.WaitForExit();
        ProbeEnd.Dispose();
        Array.ForEach(_links, File.Delete);
    }
}
