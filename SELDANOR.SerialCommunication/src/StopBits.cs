/*
 * Lists three stop bit settings: one, one and a half, and two.
 */
namespace SELDANOR.SerialCommunication
{
    public enum StopBits
    {
        One,
        OnePointFive,
        Two
    }
}
