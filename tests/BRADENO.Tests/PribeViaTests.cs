using System.Net;
using System.Net.Sockets;
using PribeVia;
using Xunit;

namespace BRADENO.Tests;

public class PribeViaTests
{
    static readonly byte[] VersionRequest = { 0x10, 0x00, 0x01, 0xff, 0x34, 0x45 };
    static readonly byte[] VersionReply = { 0x69, 0x00, 0x01, 0xff, 0x00, 0x03, 0x19, 0x01, 0x23, 0xa7, 0x5d };

    [Fact]
    public async Task VersionRequestIsSentWithItsCrcAndTheReplyIsParsed()
    {
        // Port 0 lets the system choose a free port, which LocalEndpoint then reports for the
        // connect.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var client = new TcpClient();
        client.Connect((IPEndPoint)listener.LocalEndpoint);
        using var device = listener.AcceptTcpClient().GetStream();
        // Stopping the listener after the accept leaves the accepted connection open and only
        // refuses further connects.
        listener.Stop();
        // Its own thread: a busy thread pool must not hold the reply past the 2 s wait.
        var deviceSide = Task.Factory.StartNew(() =>
        {
            var request = new byte[6];
            device.ReadExactly(request);
            device.Write(VersionReply);
            return request;
        }, TaskCreationOptions.LongRunning);

        var protocole = new GlBusProtocole(client.GetStream(), 1200, CommMode.MasterToSlave, 1, 0);
        var request = new GlBusFrame(GlBusProtocole.DefMaxTelegramDataSize)
            { GlBusFrameTyp = GlBusFrameTyp.KurztelegrammMasterToSlave, AFeld = 1, CFeld = 0xff };

        // The 2000 ms passed here is the wait for the reply that the device task's own thread is
        // there to meet.
        Assert.True(protocole.send_and_reply(request, out var reply, 2000));
        Assert.Equal(VersionRequest, await deviceSide);
        Assert.Equal(GlBusFrameTyp.LangtelegrammSlaveToMaster, reply.GlBusFrameTyp);
        Assert.Equal((1, 0xff, 3), (reply.AFeld, reply.CFeld, reply.Len));
        Assert.Equal(new byte[] { 0x19, 0x01, 0x23 }, reply.Daten[..3]);
    }

    [Fact]
    public void WaitSkipsNoiseBadCrcAndOwnDirectionAndFailsWithoutAValidReply()
    {
        var badCrc = (byte[])VersionReply.Clone();
        badCrc[^1] ^= 1;
        // The line holds, in order, a stray byte, the reply with its last byte's low bit flipped,
        // the master's own request and then the valid reply, so Wait must pass the first three to
        // find the valid reply.
        var line = new byte[] { 0x55 }.Concat(badCrc).Concat(VersionRequest).Concat(VersionReply).ToArray();

        var protocole = new GlBusProtocole(new MemoryStream(line), 1200, CommMode.MasterToSlave, 1, 0);
        Assert.True(protocole.Wait(0xff, out var reply, 500));
        Assert.Equal(0x19, reply.Daten[0]);

        // With only the corrupted reply on the line, Wait must give up after 100 ms and leave
        // reply null.
        protocole = new GlBusProtocole(new MemoryStream(badCrc), 1200, CommMode.MasterToSlave, 1, 0);
        Assert.False(protocole.Wait(0xff, out reply, 100));
        Assert.Null(reply);
    }
}
