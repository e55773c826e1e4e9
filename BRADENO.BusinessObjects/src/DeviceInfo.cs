/*
 * Reports the machine name, either alone or followed by a label for the platform the code runs on.
 */
using System;

namespace BRADENO.BusinessObjects;

public static class DeviceInfo
{
    #region Properties
    public static string DeviceName
    {
        get
        {
            return Environment.MachineName;
        }
    }
    public static string DeviceNameWithOperationSystem
    {
        get
        {
            // The checks run in order and each match overwrites os, so the last true check wins.
            // If none is true, the result ends in empty parentheses, for example "HOST ()".
            var os = string.Empty;
            if (OperatingSystem.IsAndroid() == true)
            {
                os = "Android";
            }
            if (OperatingSystem.IsIOS() == true)
            {
                os = "iOS";
            }
            if (OperatingSystem.IsBrowser() == true)
            {
                os = "Browser";
            }
            if (OperatingSystem.IsLinux() == true)
            {
                os = "Linux";
            }
            if (OperatingSystem.IsWindows() == true)
            {
                os = "Windows";
            }
            return DeviceName + " (" + os + ")";
        }
    }
    #endregion
}
