/*
 * Unknown comes first and so is the default value, which WinVersionService reads as not yet
 * computed.
 */
namespace SELDANOR.WinVersionService
{
    public enum WinVersions
    {
        Unknown,
        AnyOlderVersion,
        Win2000,
        Win2000Server,
        WinXp,
        Win2003Server,
        WinVista,
        Win2008Server,
        Windows7,
        Win2008ServerR2,
        Windows8OrAbove,
        Win2012Server,
    }
}
