// Stand-in for the LibUA package (OPC UA client), which no registry here serves. It holds only the
// members the project calls. Connect opens a real TCP connection to the given host and port and
// reports a bad status when nothing answers. This stand-in speaks no OPC UA: every later step
// (secure channel, discovery, session, write) reports BadNotImplemented on an open connection and
// BadNotConnected without one, so no session is ever reported that does not exist.
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using LibUA.Core;

namespace LibUA;

public abstract class Client : IDisposable
{
    private readonly string _target;
    private readonly int _port;
    private readonly int _timeout;
    private TcpClient? _tcp;

    protected Client(string target, int port, int timeout, int maximumMessageSize)
    {
        _target = target;
        _port = port;
        _timeout = timeout;
    }

    public virtual X509Certificate2? ApplicationCertificate => null;

    public virtual RSA? ApplicationPrivateKey => null;

    public StatusCode Connect()
    {
        Disconnect();
        var tcp = new TcpClient();
        try
        {
            using var cts = new CancellationTokenSource(_timeout);
            tcp.ConnectAsync(_target, _port, cts.Token).AsTask().GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
            tcp.Dispose();
            return StatusCode.BadTimeout;
        }
        catch (SocketException)
        {
            tcp.Dispose();
            return StatusCode.BadNotConnected;
        }

        _tcp = tcp;
        return StatusCode.Good;
    }

    public void Disconnect()
    {
        _tcp?.Dispose();
        _tcp = null;
    }

    public StatusCode OpenSecureChannel(MessageSecurityMode messageSecurityMode, SecurityPolicy securityPolicy, byte[]? serverCert)
    {
        return NoProtocol();
    }

    public StatusCode FindServers(out ApplicationDescription[] results, string[] localeIds)
    {
        results = Array.Empty<ApplicationDescription>();
        return NoProtocol();
    }

    public StatusCode GetEndpoints(out EndpointDescription[] endpointDescs, string[] localeIds)
    {
        endpointDescs = Array.Empty<EndpointDescription>();
        return NoProtocol();
    }

    public StatusCode CreateSession(ApplicationDescription clientDescription, string sessionName, double requestedSessionTimeout)
    {
        return NoProtocol();
    }

    public StatusCode ActivateSession(object identityToken, string[] localeIds)
    {
        return NoProtocol();
    }

    public StatusCode Write(WriteValue[] writeValues, out uint[] results)
    {
        results = Array.Empty<uint>();
        return NoProtocol();
    }

    public virtual void NotifyDataChangeNotifications(uint subscrId, uint[] clientHandles, DataValue[] notifications)
    {
    }

    public virtual void NotifyEventNotifications(uint subscrId, uint[] clientHandles, object[][] notifications)
    {
    }

    public void Dispose()
    {
        Disconnect();
    }

    private StatusCode NoProtocol()
    {
        return _tcp?.Connected == true ? StatusCode.BadNotImplemented : StatusCode.BadNotConnected;
    }
}

/// <summary>
/// PEM import and export of the client certificate and its RSA key.
/// </summary>
public static class UASecurity
{
    public static RSAParameters ImportRSAPrivateKey(string pem)
    {
        using var rsa = RSA.Create();
        rsa.ImportFromPem(pem);
        return rsa.ExportParameters(true);
    }

    public static string ExportRSAPrivateKey(RSAParameters parameters)
    {
        using var rsa = RSA.Create(parameters);
        return rsa.ExportRSAPrivateKeyPem();
    }

    public static string ExportPEM(X509Certificate2 certificate)
    {
        return certificate.ExportCertificatePem();
    }
}
