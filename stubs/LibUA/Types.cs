// Stand-in for the LibUA package: the OPC UA types the project names, with the values of the
// OPC UA specification. The stand-in sends no request, so the request types keep no data.
namespace LibUA.Core;

public enum StatusCode : uint
{
    Good = 0,
    BadTimeout = 0x800A0000,
    BadNotImplemented = 0x80400000,
    BadNotConnected = 0x808A0000
}

public enum ApplicationType
{
    Client = 1
}

public enum MessageSecurityMode
{
    None = 1
}

public enum SecurityPolicy
{
    None = 0
}

public enum UserTokenType
{
    Anonymous = 0,
    UserName = 1
}

public enum NodeAttribute
{
    Value = 13
}

/// <summary>
/// Only the None URI is listed here, so any other SecurityPolicy index is out of range; LibUA's
/// table holds a URI for each policy it supports.
/// </summary>
public static class Types
{
    // Indexed by SecurityPolicy.
    public static readonly string[] SLSecurityPolicyUris =
    {
        "http://opcfoundation.org/UA/SecurityPolicy#None"
    };
}

public class LocalizedText
{
    public LocalizedText(string text)
    {
    }
}

public class ApplicationDescription
{
    public ApplicationDescription(string applicationUri, string productUri, LocalizedText applicationName,
        ApplicationType type, string? gatewayServerUri, string? discoveryProfileUri, string[]? discoveryUrls)
    {
    }
}

public class UserTokenPolicy
{
    public string PolicyId { get; set; } = string.Empty;
    public UserTokenType TokenType { get; set; }
}

public class EndpointDescription
{
    public MessageSecurityMode SecurityMode { get; set; }
    public string SecurityPolicyUri { get; set; } = string.Empty;
    public byte[]? ServerCertificate { get; set; }
    public UserTokenPolicy[] UserIdentityTokens { get; set; } = Array.Empty<UserTokenPolicy>();
}

public class UserIdentityAnonymousToken
{
    public UserIdentityAnonymousToken(string policyId)
    {
    }
}

public class UserIdentityUsernameToken
{
    public UserIdentityUsernameToken(string policyId, string username, byte[] passwordHash, string algorithm)
    {
    }
}

public class NodeId
{
    public NodeId(ushort namespaceIndex, string stringIdentifier)
    {
    }
}

public class DataValue
{
    public object? Value { get; set; }
}

public class WriteValue
{
    public WriteValue(NodeId nodeId, NodeAttribute attributeId, string? indexRange, DataValue value)
    {
    }
}
