/*
 * Identifies the running Windows release in two ways: a display name read from the WMI
 * Win32_OperatingSystem Caption, and an enum value built from the Environment.OSVersion major and
 * minor numbers together with the WMI ProductType. The enum value is computed on the first read of
 * WinVersion and then cached in a static field, and IsVista tests that cached value.
 */
using System;
using System.Linq;
using System.Management;

namespace SELDANOR.WinVersionService
{
    public class WinVersionService 
    {
        /// <summary>
        /// Starts as Unknown, the enum's default, which WinVersion takes to mean not yet computed;
        /// GetWinVersion never returns Unknown, so the lookup runs only once.
        /// </summary>
        private static WinVersions _winVersion;

        public static string GetFriendlyOsName()
        {
            // Runs a new WMI query on each call and takes the Caption of the first instance; an
            // empty result or a null Caption gives null here.
            object name = new ManagementObjectSearcher( "SELECT * FROM Win32_OperatingSystem" ).Get().OfType<ManagementObject>().Select( x => x.GetPropertyValue( "Caption" ) ).FirstOrDefault();

            if ( name != null )
            {
                return name.ToString();
            }

            return "Unknown";
        }

        public static WinVersions WinVersion
        {
            get
            {
                if ( _winVersion == WinVersions.Unknown )
                {
                    _winVersion = GetWinVersion();
                }

                return _winVersion;
            }
        }

        private static WinVersions GetWinVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            if ( os.Platform != PlatformID.Win32NT )
            {
                return WinVersions.AnyOlderVersion;
            }

            int major = os.Version.Major;
            int minor = os.Version.Minor;
            // ProductType 1 marks a workstation, so any instance with another value, such as 2 or
            // 3, counts as a server; null values and an empty result leave this false.
            bool hasServerVersion = new ManagementObjectSearcher( "SELECT ProductType FROM Win32_OperatingSystem" ).Get().OfType<ManagementObject>().Select( x => x.GetPropertyValue( "ProductType" ) ).Any( x => x != null && Convert.ToUInt32( x ) != 1 );
            if ( major <= 4 )
            {
                return WinVersions.AnyOlderVersion;
            }
            if ( major == 5 && minor == 0 )
            {
                if ( hasServerVersion )
                {
                    return WinVersions.Win2000Server;
                }
                return WinVersions.Win2000;
            }
            if ( major == 5 && minor == 1 )
            {
                return WinVersions.WinXp;
            }
            // Version 5.2 without a server ProductType gives WinXp, the same as 5.1.
            if ( major == 5 && minor == 2 )
            {
                if ( hasServerVersion )
                {
                    return WinVersions.Win2003Server;
                }
                return WinVersions.WinXp;
            }
            if ( major == 6 && minor == 0 )
            {
                if ( hasServerVersion )
                {
                    return WinVersions.Win2008Server;
                }
                return WinVersions.WinVista;
            }
            if ( major == 6 && minor == 1 )
            {
                if ( hasServerVersion )
                {
                    return WinVersions.Win2008ServerR2;
                }
                return WinVersions.Windows7;
            }
            if ( major == 6 && minor == 2 )
            {
                if ( hasServerVersion )
                {
                    return WinVersions.Win2012Server;
                }
                return WinVersions.Windows8OrAbove;
            }
            // Any NT version not matched above, such as 6.3 or a higher major number, falls
            // through to Windows8OrAbove.
            return WinVersions.Windows8OrAbove;
        }

        /// <summary>
        /// True for the 6.0 and 6.1 families, both client and server; 6.2 and later return false.
        /// </summary>
        public static bool IsVista()
        {
            return WinVersion == WinVersions.WinVista || WinVersion == WinVersions.Win2008Server || WinVersion == WinVersions.Windows7 || WinVersion == WinVersions.Win2008ServerR2;
        }
        
    }
}
