/*
 * Lists five RTS settings: enable, disable, handshake, toggle and toggle per time.
 */
namespace SELDANOR.SerialCommunication
{
    public enum RTSControl
    {
        Enable,
        Disable, 
        Handshake,
        Toggle,
        TogglePerTime
    }
}
