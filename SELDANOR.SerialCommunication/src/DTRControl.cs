/*
 * Names three settings for a DTR option: enable, disable or handshake.
 */
namespace SELDANOR.SerialCommunication
{
    public enum DTRControl
    {
        Enable,
        Disable, 
        Handshake
    }
}
