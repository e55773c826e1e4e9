/*
 * Offers UDP datagrams through the BaseCommunication port interface. OpenCommunication sizes the
 * Buffers, resolves TCPIPAddress and prepares unicast and broadcast endpoints on SerialPortNoDst.
 * It then creates a MyUdpClient with SerialPortNoSrc. BytesOut sends each call as one datagram to
 * IpEndPointDst, which the Broadcast and DynamicIPAddress flags select. On the read side,
 * ByteReady, InBufferCount and GetBufferItem call ReceiveCharsOnDemand, which moves one waiting
 * datagram into ReceiveBuffer.
 */
using System.Net;
using System.Net.Sockets;

namespace SELDANOR.SerialCommunication;

public class UdpComPort : BaseCommunication
{
    private Buffer? SendBuffer;
    private Buffer? ReceiveBuffer;
    public string TCPIPAddress;
    public int SerialPortNoSrc;
    public int SerialPortNoDst;

    private MyUdpClient udpClient;
    private bool FBroadcast;
    public bool DynamicIPAddress;
    private IPEndPoint IpEndPointDstUnicast;
    private IPEndPoint IpEndPointDstBroadcast;

    /// <summary>
    /// Changing the value also updates EnableBroadcast on a live client. Before opening, only the
    /// flag is stored, and OpenCommunication applies it to the new client.
    /// </summary>
    public bool Broadcast
    {
        get => FBroadcast;
        set
        {
            if (FBroadcast != value)
            {
                if (udpClient != null)
                {
                    udpClient.EnableBroadcast = value;
                }

                FBroadcast = value;
            }
        }
    }

    /// <summary>
    /// Broadcast takes priority over everything else. Next, a dynamic address is resolved again on
    /// every read, and a failed lookup sends to IPAddress.None and clears DynamicIPAddress.
    /// Otherwise the cached unicast endpoint is used.
    /// </summary>
    private IPEndPoint IpEndPointDst =>
        Broadcast
            ? IpEndPointDstBroadcast
            : DynamicIPAddress
                ? !GetActualIPAddress(out DynamicIPAddress, out var addr, out _)
                    ? new IPEndPoint(IPAddress.None, SerialPortNoDst)
                    : new IPEndPoint(addr, SerialPortNoDst)
                : IpEndPointDstUnicast;

    public UdpComPort() : this(null)
    {
    }

    public UdpComPort(IWaitBox? WaitBox) : this(WaitBox, null)
    {
    }

    public UdpComPort(IWaitBox? WaitBox, ITimeProvider? TimeProvider) : base(WaitBox, TimeProvider)
    {
        TCPIPAddress = "";
        SerialPortNoSrc = 0;
        SerialPortNoDst = 0;

        udpClient = null;
        Broadcast = false;
        IpEndPointDstUnicast = null;
        IpEndPointDstBroadcast = null;
        SendBuffer = null;
        ReceiveBuffer = null;
    }


    /// <summary>
    /// Uses the same rules as the TCP port: a literal address is kept with the flag false, and for
    /// a name the first non-loopback IPv4 DNS answer is used with the flag true. A throwing lookup
    /// gives ErrNo 1, and no usable answer gives ErrNo 0.
    /// </summary>
    private bool GetActualIPAddress(out bool DynamicIPAddress, out IPAddress? addr, out int ErrNo)
    {
        DynamicIPAddress = false;
        addr = null;
        ErrNo = 0;
        if (IPAddress.TryParse(TCPIPAddress, out addr))
        {
            return true;
        }

        IPAddress[] hostAddresses;
        try
        {
            hostAddresses = Dns.GetHostAddresses(TCPIPAddress);
        }
        catch
        {
            ErrNo = 1;
            return false;
        }


        foreach (var address in hostAddresses)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(address))
            {
                continue;
            }

            addr = address;
            DynamicIPAddress = true;
            return true;
        }

        return false;
    }

    public override bool OpenCommunication(out string? ErrorMessage)
    {
        ErrorMessage = "";

        // The sizes are rechecked before the FOpen test, so new buffer sizes apply even when the
        // port is already open.
        if (SendBuffer == null || SendBuffer.size != SendBufferSize)
        {
            SendBuffer = new Buffer(SendBufferSize);
        }

        if (ReceiveBuffer == null || ReceiveBuffer.size != ReceiveBufferSize)
        {
            ReceiveBuffer = new Buffer(ReceiveBufferSize);
        }

        if (FOpen) return true;
        try
        {
            IPAddress? addr = null;
            if (!GetActualIPAddress(out DynamicIPAddress, out addr, out var errNo))
            {
                Logger.Error("UDP-ComPort: Invalid address ({0})!", errNo);
                ErrorMessage = $"UDP-ComPort: Invalid address ({errNo})!";
                return false;
            }

            IpEndPointDstUnicast = new IPEndPoint(addr, SerialPortNoDst);
            // Both endpoints are built up front so that toggling Broadcast later only switches
            // which one IpEndPointDst returns.
            IpEndPointDstBroadcast = new IPEndPoint(IPAddress.Broadcast, SerialPortNoDst);
            udpClient = new MyUdpClient(SerialPortNoSrc);
            udpClient.EnableBroadcast = Broadcast;

            FOpen = true;
        }
        catch (Exception e)
        {
            // An exception still leaves FOpen true and the method returning true. udpClient may
            // then be null, and BytesOut and ReceiveCharsOnDemand turn the resulting exception
            // into false.
            Logger.Error(e, "UDP-Comport: Error opening but temporary error assumed");
            FOpen = true;
        }

        FlushInBuffer();
        FlushOutBuffer();
        ReceiveBuffer?.Clear();

        return true;
    }

    public override bool CloseCommunication()
    {
        if (!FOpen) return true;
        // The client is closed but kept in the field. Reopening replaces it with a new
        // MyUdpClient.
        udpClient?.Close();
        FOpen = false;
        return true;
    }

    public override bool DCD => false;

    public override bool CTS => false;

    /// <summary>
    /// Reads at most one datagram per call and discards the sender's endpoint. Exceptions are
    /// swallowed without logging and reported as false.
    /// </summary>
    public bool ReceiveCharsOnDemand()
    {
        try
        {
            if (udpClient.Available == 0)
            {
                return false;
            }

            IPEndPoint? ipEP = null;
            var receiveBuffer = udpClient.Receive(ref ipEP);
            ReceiveBuffer.PutBytes(receiveBuffer, receiveBuffer.Length);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public override void FlushInBuffer()
    {
        ReceiveBuffer.Clear();
    }

    public override void FlushOutBuffer()
    {
        SendBuffer.Clear();
    }

    public override bool BytesOut(byte[] Buffer, int Offset, int Length)
    {
        if (!FOpen || Buffer.Length == 0)
        {
            return false;
        }

        try
        {
            var datalength = 0;
            // A nonzero Offset copies the slice into a new array first, because this Send overload
            // takes data from index 0. For example, Offset 3 and Length 5 send Buffer[3] through
            // Buffer[7].
            if (Offset > 0)
            {
                var data = new byte[Length];
                Array.Copy(Buffer, Offset, data, 0, Length);
                datalength = udpClient.Send(data, Length, IpEndPointDst);
            }
            else
            {
                datalength = udpClient.Send(Buffer, Length, IpEndPointDst);
            }


            // A short send, where the sent count differs from Length, counts as failure even
            // though no exception was thrown.
            if (datalength != Length)
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The client is polled only when the buffer is empty, so one call adds at most one datagram.
    /// </summary>
    public override bool ByteReady()
    {
        if (ReceiveBuffer.Count == 0)
        {
            ReceiveCharsOnDemand();
        }

        return ReceiveBuffer.Count > 0;
    }

    public override int InBufferCount()
    {
        ReceiveCharsOnDemand();
        return ReceiveBuffer.Count;
    }

    public int OutBufferCount()
    {
        return SendBuffer.Count;
    }


    public override bool GetBufferItem(out BufferItem bi)
    {
        if (ReceiveBuffer.Count == 0)
        {
            ReceiveCharsOnDemand();
        }

        if (ReceiveBuffer.Count > 0)
        {
            bi = ReceiveBuffer.Get()!;
            return true;
        }

        bi = new BufferItem();
        return false;
    }

    public override bool GetByte(out byte b)
    {
        if (GetBufferItem(out var bi))
        {
            b = bi.Data;
            return true;
        }

        b = 0;
        return false;
    }
}
