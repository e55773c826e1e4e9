/*
 * Pushes one measurement record (index, state, X/Y/Z coordinates and an angle) to an OPC UA server
 * as six node writes. ExportToOPCUA parses the tunnel's endpoint string into host, port and
 * namespace index. It then connects once without security to discover endpoints, reconnects to the
 * chosen None/None endpoint, and opens an anonymous session. Every failure is reported to the user
 * through the messenger as an error notification and yields false; success sends an information
 * notification and yields true. The nested client supplies the application certificate and key
 * that LibUA asks for, loading them from disk or creating and saving a self-signed pair.
 */
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Resources;
using LibUA;
using LibUA.Core;
using NLog;
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace BRADENO.ServiceLayer.Concrete
{
    /// <summary>
    /// Results reach the caller only as a bool; the reason for a failure is carried solely by the
    /// notification sent through _messenger.
    /// </summary>
    public class HkExportService : IHkExportService
    {
        private readonly IMessenger _messenger;

        private readonly IConfigurationDataService _configurationDataService;
        private readonly IMSeriesDataService _mSeriesDataService;
        private readonly IMLevelDataService _mLevelDataService;
        private readonly IProjectDataService _projectDataService;

        private readonly Logger _logger = LogManager.GetLogger("HkExportService");

        public HkExportService(
            IMessenger messenger,
            IConfigurationDataService configurationDataService,
            IMSeriesDataService mSeriesDataService,
            IMLevelDataService mLevelDataService,
            IProjectDataService projectDataService)
        {
            _messenger = messenger;

            _configurationDataService = configurationDataService;
            _mSeriesDataService = mSeriesDataService;
            _mLevelDataService = mLevelDataService;
            _projectDataService = projectDataService;
        }

        /// <summary>
        /// Returns true only when all six node writes come back Good. Every earlier exit returns
        /// false after sending exactly one error notification, except the per-node check, which may
        /// send several. The port defaults to 4840 and the namespace index to 2 when the endpoint
        /// string does not give them.
        /// </summary>
        public bool ExportToOPCUA(VertTunnel vertTunnel, HkExportData exportData)
        {
            // Parse OPC-UA endpoint
            string endpoint = vertTunnel.OpcUaEndpoint;
            // default OPC-UA endpoint port
            int port = 4840;
            // default namespace index
            ushort nsIdx = 2;

            // accepted formats:
            // opc.tcp://127.0.0.1:55455
            // opc.tcp://127.0.0.1:55455;ns=2

            // first, remove the URI scheme from endpoint if available
            string schemePrefix = "opc.tcp://";
            if (endpoint.StartsWith(schemePrefix))
            {
                endpoint = endpoint.Substring(schemePrefix.Length, endpoint.Length - schemePrefix.Length);
            }

            // split hostname/port and namespace index
            string[] parts = endpoint.Split(";");

            // Only parts[0] and parts[1] are read, so any further ";"-separated text is ignored.
            // With no ";" the namespace index stays at its default of 2.
            if (parts.Length > 1)
            {
                // second part after ";" needs to contain the namespace index like "ns=2"

                endpoint = parts[0];

                string nsIdxPrefix = "ns=";
                string nsSubStr = parts[1];
                // The text after ";" must begin with "ns=" and carry a ushort after the "=".
                // "ns=3" gives 3, while "ns=" or "ns=abc" fails TryParse and aborts the export
                // with the syntax error.
                if (nsSubStr.StartsWith(nsIdxPrefix))
                {
                    string[] nsParts = nsSubStr.Split("=");
                    if (nsParts.Length > 1)
                    {
                        // nsParts[1] is the text between the first and second "=", so "ns=2=5"
                        // yields 2.
                        if (!ushort.TryParse(nsParts[1], out nsIdx))
                        {
                            _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAEndpointSyntaxError) });
                            return false;
                        }
                    }
                    else
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAEndpointSyntaxError) });
                        return false;
                    }
                }
                else
                {
                    _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAEndpointSyntaxError) });
                    return false;
                }
            }

            // now the remaining hostname/port part can get parsed
            Regex regex = new Regex(@"^(.*):(\d+)$");
            Match match = regex.Match(endpoint);
            if (match.Success)
            {
                endpoint = match.Groups[1].Value;
                // The regex already guarantees digits only, so TryParse fails only when the number
                // is beyond the Int32 range.
                if (!Int32.TryParse(match.Groups[2].Value, out port))
                {
                    _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAEndpointSyntaxError) });
                    return false;
                }
            }
            else
            {
                _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAEndpointSyntaxError) });
                return false;
            }




            // Passed to the client constructor as its timeout.
            int timeout = 5000;

            try
            {
                // Also used when creating the session below. Its application URI "urn:HKVertical"
                // is the same URI placed in the subject alternative name of a generated client
                // certificate.
                var appDescription = new ApplicationDescription(
                "urn:HKVertical", "uri:HKVertical",
                new LocalizedText("HKVertical Client"), ApplicationType.Client,
                null, null, null);

                // The using block disposes the client on every return path inside it, including
                // the early error returns and exceptions.
                using (DemoClient client = new DemoClient(endpoint, port, timeout))

                {
                    // These settings select the endpoint in the second connection phase and decide
                    // which identity token is used.
                    var secmode = MessageSecurityMode.None;
                    var policy = LibUA.Core.SecurityPolicy.None;
                    bool useAnonymous = true;

                    // The first connection is for discovery only: an unsecured channel is used to
                    // list servers and endpoints, then the client disconnects.
                    StatusCode status = client.Connect();
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAConnectFailed, (uint)status) });
                        return false;
                    }

                    // Open unprotected channel for FindServers

                    status = client.OpenSecureChannel(MessageSecurityMode.None, LibUA.Core.SecurityPolicy.None, null);
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUASecureChannelFailed, (uint)status) });
                        return false;
                    }

                    // The server list is not used further; a non-Good status still aborts the
                    // export.
                    status = client.FindServers(out var servers, new string[] { "en" });
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAFindServersFailed, (uint)status) });
                        return false;
                    }

                    // The endpoint list is kept for choosing the endpoint and its server
                    // certificate after the reconnect.
                    status = client.GetEndpoints(out var endpoints, new string[] { "en" });
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAGetEndpoints, (uint)status) });
                        return false;
                    }

                    // Ends the discovery connection so the same client object can connect again
                    // with the chosen security settings.
                    client.Disconnect();

                    // SLSecurityPolicyUris is indexed by the policy enum value to get its URI. An
                    // endpoint must match both the security mode and that URI, and the first match
                    // is taken.
                    var selectedEndpoint = endpoints.FirstOrDefault(
                        e => e.SecurityMode == secmode &&
                            e.SecurityPolicyUri == LibUA.Core.Types.SLSecurityPolicyUris[(int)policy]);

                    if (selectedEndpoint == null)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUANoEndpointFound) });
                        return false;
                    }

                    byte[] serverCert = selectedEndpoint.ServerCertificate;

                    // Second connection phase: a new connection, then a channel opened with the
                    // selected endpoint's certificate.
                    status = client.Connect();
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAConnectFailed, (uint)status) });
                        return false;
                    }

                    status = client.OpenSecureChannel(secmode, policy, serverCert);
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUASecureChannelFailed, (uint)status) });
                        return false;
                    }

                    // The session uses the application description built above.
                    status = client.CreateSession(
                        appDescription, "urn:HKVertical", 120.0);
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUACreateSessionFailed, (uint)status) });
                        return false;
                    }

                    // useAnonymous is set to true above, so the anonymous token is the path taken.
                    if (useAnonymous)
                    {
                        // First throws if the endpoint offers no anonymous token. That exception
                        // is caught below and reported as an export exception rather than an
                        // activation failure.
                        string authTokenId = selectedEndpoint.UserIdentityTokens.First(
                            e => e.TokenType == UserTokenType.Anonymous).PolicyId;

                        status = client.ActivateSession(
                            new UserIdentityAnonymousToken(authTokenId),
                            new string[] { "en" });
                        if (status != StatusCode.Good)
                        {
                            _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAActivateSessionFailed, (uint)status) });
                            return false;
                        }
                    }
                    else
                    {
                        // Uses the endpoint's user-name token policy with fixed credentials; its
                        // status is checked after the branch.
                        string authTokenId = selectedEndpoint.UserIdentityTokens.First(
                            e => e.TokenType == UserTokenType.UserName).PolicyId;

                        status = client.ActivateSession(
                            new UserIdentityUsernameToken(
                                authTokenId,
                                "plc-user",
                                new System.Text.UTF8Encoding().GetBytes("PASSWORD_PLACEHOLDER"),
                                "http://www.w3.org/2001/04/xmlenc#rsa-oaep"),
                            new string[] { "en" });
                    }

                    // Checks the status left by the user-name activation; after an anonymous
                    // activation it has already been checked inside that branch.
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAActivateSessionFailed, (uint)status) });
                        return false;
                    }

                    // Each node ID is a string identifier in namespace nsIdx: this quoted path
                    // plus one quoted member name, e.g. root + "\"MeasIdx\"". The six values are
                    // sent in a single Write request.
                    string oidRoot = "\"34_Measurement_GlobalDB\".\"Msmt\".\"ShaftMeasure\".\"HKVertical_Data\".";
                    WriteValue[] writeValues = new WriteValue[]
                    {
                        new WriteValue(new NodeId(nsIdx, oidRoot + "\"MeasIdx\""), NodeAttribute.Value, null,
                            new DataValue { Value = exportData.MeasIdx }),
                        new WriteValue(new NodeId(nsIdx, oidRoot + "\"State\""), NodeAttribute.Value, null,
                            new DataValue { Value = exportData.State }),
                        new WriteValue(new NodeId(nsIdx, oidRoot + "\"XCoord\""), NodeAttribute.Value, null,
                            new DataValue { Value = exportData.XCoord }),
                        new WriteValue(new NodeId(nsIdx, oidRoot + "\"YCoord\""), NodeAttribute.Value, null,
                            new DataValue { Value = exportData.YCoord }),
                        new WriteValue(new NodeId(nsIdx, oidRoot + "\"ZCoord\""), NodeAttribute.Value, null,
                            new DataValue { Value = exportData.ZCoord }),
                        new WriteValue(new NodeId(nsIdx, oidRoot + "\"AlphaAng\""), NodeAttribute.Value, null,
                            new DataValue { Value = exportData.AlphaAng })
                    };

                    // A Good overall status only means the request was processed; each node still
                    // has its own result code, checked below.
                    status = client.Write(writeValues, out uint[] writeResults);
                    if (status != StatusCode.Good)
                    {
                        _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAWriteFailed, (uint)status) });
                        return false;
                    }
                    // The loop reports every failing node before returning, rather than stopping
                    // at the first one.
                    bool writeOk = true;
                    // The count 6 matches the six WriteValues above. The error message numbers
                    // nodes from 1, so the "XCoord" write is node 3.
                    for (int i = 0; i < 6; i++)
                    {
                        if (writeResults[i] != (uint)StatusCode.Good)
                        {
                            _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAWriteError, i + 1, writeResults[i]) });
                            writeOk = false;
                        }
                    }
                    if (!writeOk)
                    {
                        return false;
                    }

                    // Sent only when all six results are Good; the method then leaves the using
                    // block and returns true.
                    _messenger.Send(new UserNotificationMessage { Type = NotificationType.Information, Message = string.Format(HKResources.ExportOPCUAFinished) });

                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown in the try block, such as connection errors, a missing
                // anonymous token, or I/O failures while the client builds a certificate, and
                // reports the exception message.
                _messenger.Send(new UserNotificationMessage { Type = NotificationType.Error, Message = string.Format(HKResources.ExportOPCUAException, ex.Message) });
                return false;
            }

            return true;
        }

        /// <summary>
        /// LibUA.Client subclass that provides the application certificate and RSA private key
        /// through its overridden properties. It loads or creates both in its constructor.
        /// </summary>
        private class DemoClient : LibUA.Client
        {
            /// <summary>
            /// Both fields stay null if loading and the fallback generation both fail; in that case
            /// the constructor throws and the client is never created.
            /// </summary>
            X509Certificate2? appCertificate = null;
            RSA? cryptPrivateKey = null;
            public override X509Certificate2? ApplicationCertificate
            {
                get
                {
                    return appCertificate;
                }
            }
            public override RSA? ApplicationPrivateKey
            {
                get
                {
                    return cryptPrivateKey;
                }
            }

            /// <summary>
            /// Looks in the working directory first. If reading either file or importing the key
            /// throws, it generates a new pair and writes it to the same file names, so a later run
            /// can load it.
            /// </summary>
            private void LoadCertificateAndPrivateKey()
            {
                // Load a pre-existing certificate and private key
                // Or use previously generated files if they exist

                try
                {
                    appCertificate = new X509Certificate2("ClientCert.der");

                    // The parameters read from the PEM file replace this key's contents once they
                    // are imported.
                    cryptPrivateKey = RSA.Create();
                    cryptPrivateKey.KeySize = 2048;
                    RSAParameters rsaParams = UASecurity.ImportRSAPrivateKey(File.ReadAllText("ClientKey.pem"));
                    cryptPrivateKey.ImportParameters(rsaParams);
                }
                catch
                {
                    // Fallback: builds a certificate request for a non-CA end-entity certificate
                    // with subject key identifier, key usage and enhanced key usage extensions.
                    var name = new X500DistinguishedName("CN=Client certificate;OU=Example", X500DistinguishedNameFlags.UseSemicolons);

                    var sanb = new SubjectAlternativeNameBuilder();
                    sanb.AddUri(new System.Uri("urn:HKVertical"));

                    // The 4096-bit key signs the self-signed certificate. Its parameters,
                    // including the private part, are exported before the using block disposes it.
                    using (RSA rsa = System.Security.Cryptography.RSA.Create(4096))
                    {
                        var request = new CertificateRequest(name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                        request.CertificateExtensions.Add(sanb.Build(false));
                        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                        request.CertificateExtensions.Add(new X509KeyUsageExtension(
                                X509KeyUsageFlags.DataEncipherment |
                                X509KeyUsageFlags.KeyEncipherment |
                                X509KeyUsageFlags.NonRepudiation |
                                X509KeyUsageFlags.DigitalSignature, false));
                        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection()
                        {
                            new Oid("1.3.6.1.5.5.7.3.8"),
                            new Oid("1.3.6.1.5.5.7.3.1"),
                            new Oid("1.3.6.1.5.5.7.3.2"),
                            new Oid("1.3.6.1.5.5.7.3.3"),
                            new Oid("1.3.6.1.5.5.7.3.4"),
                            new Oid("1.3.6.1.5.5.7.3.8"),
                            new Oid("1.3.6.1.5.5.7.3.9"),
                        }, true));

                        // Starting validity one day in the past makes the certificate valid at
                        // once even if a clock lags slightly; it stays valid for 3650 days.
                        var selfsigned = request.CreateSelfSigned(
                            new System.DateTimeOffset(System.DateTime.UtcNow.AddDays(-1)),
                            new System.DateTimeOffset(System.DateTime.UtcNow.AddDays(3650)));

                        // Builds the certificate object from the exported PFX bytes with an empty
                        // password.
                        appCertificate = new X509Certificate2(
                            selfsigned.Export(X509ContentType.Pfx, ""),
                            "",
                            X509KeyStorageFlags.DefaultKeySet);

                        // New certificate isn't trusted by the server, move it into the PKI trusted certificates directory

                        var rsaParams = rsa.ExportParameters(true);

                        // Writes the certificate and the private key so the next client
                        // construction can load them instead of generating again. A failed write
                        // throws out of this catch and on to the caller.
                        File.WriteAllText("ClientCert.der", UASecurity.ExportPEM(appCertificate));
                        File.WriteAllText("ClientKey.pem", UASecurity.ExportRSAPrivateKey(rsaParams));
                        cryptPrivateKey = RSA.Create();
                        cryptPrivateKey.KeySize = 2048;
                        cryptPrivateKey.ImportParameters(rsaParams);
                    }
                }
            }

            /// <summary>
            /// The fourth base argument, 2^18 = 262144, is passed to the base as a buffer or
            /// message size limit, fixed here.
            /// </summary>
            public DemoClient(string Target, int Port, int Timeout)
                : base(Target, Port, Timeout, (int)System.Math.Pow(2, 18))
            {
                LoadCertificateAndPrivateKey();
            }

            /// <summary>
            /// Prints one console line per client handle. It reads notifications[i] for each
            /// handle, so the two arrays are expected to be the same length.
            /// </summary>
            public override void NotifyDataChangeNotifications(uint subscrId, uint[] clientHandles, DataValue[] notifications)
            {
                for (int i = 0; i < clientHandles.Length; i++)
                {
                    Console.WriteLine("subscrId {0} handle {1}: {2}", subscrId, clientHandles[i], notifications[i].Value.ToString());
                }
            }

            /// <summary>
            /// Same per-handle console output as for data changes, with each event's fields joined
            /// by commas.
            /// </summary>
            public override void NotifyEventNotifications(uint subscrId, uint[] clientHandles, object[][] notifications)
            {
                for (int i = 0; i < clientHandles.Length; i++)
                {
                    Console.WriteLine("subscrId {0} handle {1}: {2}", subscrId, clientHandles[i], String.Join(",", notifications[i]));
                }
            }
        }
    }
}
