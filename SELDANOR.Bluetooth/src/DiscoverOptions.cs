/*
 * Holds settings for LE discovery: the accepted name prefixes and flags for which services to
 * query and whether to connect.
 */
namespace SELDANOR.Bluetooth;

public class DiscoverOptions
{
    public List<string> AllowedNamePrefixes = new List<string>();
    public bool OnlyDevicesWithCustomSerialService = false;
    public bool QueryBatteryService = false; 
    public bool QueryGenericAccessService = false;
    public bool ConnectToGattServer = false;
}
