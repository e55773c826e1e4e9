/*
 * Wraps a TCP client connection in the BaseCommunication port interface. OpenCommunication sizes
 * the send and receive Buffers, resolves TcpIpAddress and connects to SerialPortNoDst. Reading is
 * pull-based: ByteReady, InBufferCount and GetBufferItem call ReceiveCharsOnDemand, which moves
 * the bytes the socket already holds into the receive Buffer. BytesOut writes straight to the
 * network stream and reconnects when the connection has dropped. ConnectTcpClient rebuilds the
 * reader and writer on each connect, and DisconnectTcpClient drops them, so OpenCommunication must
 * run before any read, flush or write.
 */
using System.Net;
using System.Net.Sockets;

namespace SELDANOR.SerialCommunication;

public class TcpComPort : BaseCommunication
{
    /// <summary>
    /// Both buffers stay null until OpenCommunication creates them, so FlushInBuffer, ByteReady and
    /// the other buffer users need that call first.
    /// </summary>
    private Buffer _sendBuffer;
    private Buffer _receiveBuffer;
    public string TcpIpAddress;
    public int SerialPortNoSrc;
    public int SerialPortNoDst;

    private TcpClient _tcpClient;
    private BinaryWriter _clientBinaryWriter;
    private BinaryReader _clientBinaryReader;

    /// <summary>
    /// Written by GetActualIPAddress: true when TcpIpAddress was a host name resolved through DNS,
    /// false when it parsed as a literal address or resolution failed.
    /// </summary>
    public bool DynamicIpAddress;
    private IPEndPoint _ipEndPointDstUnicast;

    /// <summary>
    /// When DynamicIpAddress is set, each read resolves the name again and writes the new flag
    /// back. A failed lookup yields an endpoint on IPAddress.None and clears the flag, so later
    /// reads return the cached unicast endpoint.
    /// </summary>
    private IPEndPoint IpEndPointDst =>
        DynamicIpAddress
            ? !GetActualIPAddress(out DynamicIpAddress, out var addr, out _)
                ? new IPEndPoint(IPAddress.None, SerialPortNoDst)
                : new IPEndPoint(addr, SerialPortNoDst)
            : _ipEndPointDstUnicast;

    public TcpComPort() : this(null)
    {
    }

    public TcpComPort(IWaitBox? WaitBox) : this(WaitBox, null)
    {
    }

    public TcpComPort(IWaitBox? WaitBox, ITimeProvider? TimeProvider) : base(WaitBox, TimeProvider)
    {
        TcpIpAddress = "";
        SerialPortNoSrc = 0;
        SerialPortNoDst = 0;

        _tcpClient = null;
        _ipEndPointDstUnicast = null;
        _sendBuffer = null;
        _receiveBuffer = null;
        _clientBinaryReader = null;
        _clientBinaryWriter = null;
    }

    /// <summary>
    /// A literal address is returned as is with DynamicIPAddress false. Otherwise DNS is asked, and
    /// the first IPv4 address that is not loopback is taken with DynamicIPAddress true. For
    /// example, an answer of an IPv6 address, then a loopback one, then a LAN IPv4 address returns
    /// the third. A throwing lookup gives ErrNo 1. An answer with no suitable address returns false
    /// with ErrNo still 0.
    /// </summary>
    private bool GetActualIPAddress(out bool DynamicIPAddress, out IPAddress? addr, out int ErrNo)
    {
        DynamicIPAddress = false;
        addr = null;
        ErrNo = 0;
        if (IPAddress.TryParse(TcpIpAddress, out addr))
        {
            return true;
        }

        IPAddress[] hostAddresses;
        try
        {
            hostAddresses = Dns.GetHostAddresses(TcpIpAddress);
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

        // The buffers are checked before the FOpen test, so a changed SendBufferSize or
        // ReceiveBufferSize takes effect even on a port that is already open.
        if (_sendBuffer == null || _sendBuffer.size != SendBufferSize)
        {
            _sendBuffer = new Buffer(SendBufferSize);
        }

        if (_receiveBuffer == null || _receiveBuffer.size != ReceiveBufferSize)
        {
            _receiveBuffer = new Buffer(ReceiveBufferSize);
        }

        if (FOpen) return true;
        try
        {
            IPAddress? addr = null;
            if (!GetActualIPAddress(out DynamicIpAddress, out addr, out var errNo))
            {
                Logger.Error("TCP-ComPort: Invalid address ({0})!", errNo);
                ErrorMessage = $"TCP-ComPort: Invalid address ({errNo})!";
                return false;
            }

            // The endpoint is cached here because ConnectTcpClient, and every later reconnect,
            // connects to this field.
            _ipEndPointDstUnicast = new IPEndPoint(addr, SerialPortNoDst);
            ConnectTcpClient();

            FOpen = true;
        }
        catch (Exception e)
        {
            // A throwing connect still marks the port open and returns true. _tcpClient then
            // exists but is not connected, so the next BytesOut sees Connected false and calls
            // ConnectTcpClient again.
            Logger.Error(e, "TCP-Comport: Error opening but temporary error assumed");
            FOpen = true;
        }

        _receiveBuffer.Clear();

        return true;
    }

    private bool ConnectTcpClient()
    {
        // NoDelay turns off Nagle batching so short writes leave at once instead of waiting to be
        // merged.
        _tcpClient = new TcpClient()
        {
            NoDelay = true,
        };
        _tcpClient.Connect(_ipEndPointDstUnicast);
        var isConnected = _tcpClient.Connected;
        Logger.Debug("ConnectTcpClient: {0}", isConnected);
        if (isConnected)
        {
            var networkStream = _tcpClient.GetStream();
            _clientBinaryReader = new BinaryReader(networkStream);
            _clientBinaryWriter = new BinaryWriter(networkStream);
            // The receive Buffer is cleared and the send Buffer emptied on every new connection,
            // so bytes from an earlier connection are not mixed with the new one.
            FlushInBuffer();
            FlushOutBuffer();
        }
        else
        {
            _clientBinaryReader = null;
            _clientBinaryWriter = null;
        }

        return isConnected;
    }

    private void DisconnectTcpClient()
    {
        Logger.Debug("DisconnectTcpClient");
        // The null checks let this run on a port that never connected; afterwards all three fields
        // are null.
        _clientBinaryReader?.Close();
        _clientBinaryWriter?.Close();
        _clientBinaryReader = null;
        _clientBinaryWriter = null;
        _tcpClient?.Close();
        _tcpClient = null;
    }

    /// <summary>
    /// Always builds a fresh TcpClient; Connect throws on failure instead of returning false, so
    /// callers wrap this call in try.
    /// </summary>
    private bool ReconnectTcpClient()
    {
        DisconnectTcpClient();
        var isConnected = ConnectTcpClient();
        return isConnected;
    }

    public override bool CloseCommunication()
    {
        if (!FOpen) return true;
        DisconnectTcpClient();
        FOpen = false;
        return true;
    }

    public override bool DCD => false;

    public override bool CTS => false;

    /// <summary>
    /// Non-blocking poll: when Available is 0 it returns false at once, otherwise it reads exactly
    /// Available bytes into the receive Buffer. Any exception, including a null client before
    /// opening, is logged and returns false.
    /// </summary>
    public bool ReceiveCharsOnDemand()
    {
        try
        {
            if (_tcpClient.Available == 0)
            {
                return false;
            }

            var receiveBuffer = _clientBinaryReader.ReadBytes(_tcpClient.Available);
            _receiveBuffer.PutBytes(receiveBuffer, receiveBuffer.Length);
            return true;
        }
        catch (Exception e)
        {
            Logger.Error(e, "ReceiveCharsOnDemand Exception");
            return false;
        }
    }

    public override void FlushInBuffer()
    {
        _receiveBuffer.Clear();
    }

    public override void FlushOutBuffer()
    {
        try
        {
            _clientBinaryWriter?.Flush();
        }
        catch (Exception e)
        {
            Logger.Error(e, "FlushOutBuffer Exception");
        }

        _sendBuffer.Clear();
    }

    public override bool BytesOut(byte[] buffer, int offset, int length)
    {
        // The empty check looks at the whole array, not at length, so a zero length on a non-empty
        // array still goes on to Write.
        if (!FOpen || buffer.Length == 0)
        {
            return false;
        }

        var tryToSend = false;
        try
        {
            // tryToSend records whether the connection looked alive before writing. Only then does
            // an IOException earn one reconnect and one retry of the same write.
            tryToSend = _tcpClient.Connected;
            if (!tryToSend)
            {
                Logger.Debug("Try reconnect after not connected");
                if (!ConnectTcpClient())
                {
                    return false;
                }
            }

            _clientBinaryWriter.Write(buffer, offset, length);
            _clientBinaryWriter.Flush();
        }
        catch (IOException ioException)
        {
            Logger.Error(ioException, "Try reconnect after IOException");
            // If the failure came while connecting a dropped client, a second reconnect is not
            // tried.
            if (!tryToSend)
            {
                return false;
            }

            try
            {
                if (!ReconnectTcpClient())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "ByteOut Exception 7");
                return false;
            }
            
            try
            {
                _clientBinaryWriter.Write(buffer, offset, length);
                _clientBinaryWriter.Flush();
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "ByteOut Exception 7");
                return false;
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "ByteOut Exception 8");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The socket is polled only when the buffer is empty, so bytes already buffered are answered
    /// without touching the network.
    /// </summary>
    public override bool ByteReady()
    {
        if (_receiveBuffer.Count == 0)
        {
            ReceiveCharsOnDemand();
        }

        return _receiveBuffer.Count > 0;
    }

    public override int InBufferCount()
    {
        // Unlike ByteReady, this always polls first, so the count includes everything that has
        // already arrived on the socket.
        ReceiveCharsOnDemand();
        return _receiveBuffer.Count;
    }

    public int OutBufferCount()
    {
        return _sendBuffer.Count;
    }


    /// <summary>
    /// Polls only when the buffer is empty and then takes one item. On failure bi is a default
    /// BufferItem and false is returned.
    /// </summary>
    public override bool GetBufferItem(out BufferItem bi)
    {
        if (_receiveBuffer.Count == 0)
        {
            ReceiveCharsOnDemand();
        }

        if (_receiveBuffer.Count > 0)
        {
            bi = _receiveBuffer.Get();
            return true;
        }

        bi = new BufferItem();
        return false;
    }

    /// <summary>
    /// Passes on GetBufferItem's result and yields 0 when nothing was read.
    /// </summary>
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
