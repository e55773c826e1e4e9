/*
 * Checks the three SELDANOR ports against real peers. SerialComPort talks to a second
 * SerialComPort over a socat pseudo-terminal pair. TcpComPort talks to a loopback TcpListener.
 * UdpComPort talks to a loopback UdpClient. A final test checks the failure paths: sending on an
 * unopened port, and a read that times out short.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using SELDANOR.SerialCommunication;
using Xunit;

namespace BRADENO.Tests;

public class SerialCommunicationTests
{
    /// <summary>
    /// Reads up to length bytes within timeOut milliseconds and decodes only the read bytes, so a
    /// short read gives a shorter string.
    /// </summary>
    static string Receive(BaseCommunication port, int length, int timeOut = 2000)
    {
        var buffer = new byte[length];
        port.BytesIn(ref buffer, out var read, length, timeOut);
        return System.Text.Encoding.ASCII.GetString(buffer, 0, read);
    }

    [Fact]
    public void SerialComPortExchangesBytesWithAPeerOnAPseudoTerminalPair()
    {
        // The two "-d" flags make socat print each pty path on stderr. raw,echo=0 passes bytes
        // unchanged and sends none back.
        using var socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0")
            { RedirectStandardError = true })!;
        var ptys = new List<string>();
        // Each stderr line may carry one "PTY is <path>" match; reading goes on until both paths
        // are known, and blocks if socat never prints them.
        while (ptys.Count < 2)
            ptys.AddRange(Regex.Matches(socat.StandardError.ReadLine()!, "PTY is (\\S+)").Select(m => m.Groups[1].Value));
        // On Linux the device path is given through ComPortName; drivers build "COM<n>" only on Windows.
        var port = new SerialComPort { ComPortName = ptys[0], Baudrate = 9600 };
        var peer = new SerialComPort { ComPortName = ptys[1], Baudrate = 9600 };
        // The finally block closes both ports and kills socat even when an assertion fails.
        try
        {
            Assert.True(port.OpenCommunication(out var error), error);
            Assert.True(peer.OpenCommunication(out error), error);
            Assert.True(port.StringOut("Q\r"));
            Assert.Equal("Q\r", Receive(peer, 2));
            Assert.True(peer.StringOut("A+0.1234B-0.0056\r"));
            // Reads until the "\r" terminator within 2000 ms; the returned line leaves the
            // terminator out.
            Assert.True(port.ReadStrTo(out var line, "\r", 2000));
            Assert.Equal("A+0.1234B-0.0056", line);
        }
        finally
        {
            port.CloseCommunication();
            peer.CloseCommunication();
            socat.Kill();
        }
    }

    [Fact]
    public void TcpComPortExchangesBytesWithAServer()
    {
        // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = new TcpComPort
            { TcpIpAddress = "127.0.0.1", SerialPortNoDst = ((IPEndPoint)listener.LocalEndpoint).Port };
        Assert.True(port.OpenCommunication(out _));
        // The connection made by OpenCommunication waits in the listener's backlog until it is
        // accepted here. Stopping the listener afterwards refuses new clients but keeps this one.
        using var peer = listener.AcceptTcpClient().GetStream();
        listener.Stop();

        Assert.True(port.StringOut("ping"));
        var received = new byte[4];
        // Blocks until all four bytes have arrived.
        peer.ReadExactly(received);
        Assert.Equal("ping"u8.ToArray(), received);
        peer.Write("pong"u8);
        Assert.Equal("pong", Receive(port, 4));
        port.CloseCommunication();
    }

    [Fact]
    public void UdpComPortExchangesDatagramsWithAPeer()
    {
        using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var port = new UdpComPort
            { TCPIPAddress = "127.0.0.1", SerialPortNoDst = ((IPEndPoint)peer.Client.LocalEndPoint!).Port };
        Assert.True(port.OpenCommunication(out _));

        Assert.True(port.StringOut("ping"));
        IPEndPoint? sender = null;
        // Receive fills sender with the port's endpoint, which the reply is sent back to.
        Assert.Equal("ping"u8.ToArray(), peer.Receive(ref sender));
        peer.Send("pong"u8.ToArray(), 4, sender);
        Assert.Equal("pong", Receive(port, 4));
        port.CloseCommunication();
    }

    [Fact]
    public void ClosedPortsRefuseToSendAndAShortReadEndsAtTheTimeout()
    {
        // The port is never opened, so both send calls must return false.
        var port = new UdpComPort { TCPIPAddress = "127.0.0.1" };
        Assert.False(port.StringOut("x"));
        Assert.False(port.BytesOut(new byte[] { 1 }, 0, 1));

        using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        port.SerialPortNoDst = ((IPEndPoint)peer.Client.LocalEndPoint!).Port;
        port.OpenCommunication(out _);
        // This first datagram tells the peer which endpoint to answer.
        port.StringOut("?");
        IPEndPoint? sender = null;
        peer.Receive(ref sender);
        peer.Send("abc"u8.ToArray(), 3, sender);
        var buffer = new byte[5];
        // Asks for 5 bytes within 300 ms but only 3 arrive. BytesIn therefore returns false and
        // still reports the 3 bytes it read.
        Assert.False(port.BytesIn(ref buffer, out var read, 5, 300));
        Assert.Equal(3, read);
        port.CloseCommunication();
    }
}
