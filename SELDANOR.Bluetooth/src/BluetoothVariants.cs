namespace SELDANOR.Bluetooth;

/// <summary>
/// Enums
/// </summary>
public enum BluetoothVariants
{
    /// <summary>
    /// Classic and LE choose which kind of connection OpenCommunication opens.
    /// </summary>
    Classic,
    LE
}
