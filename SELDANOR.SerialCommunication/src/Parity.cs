/*
 * Lists five parity settings: none, odd, even, mark and space.
 */
namespace SELDANOR.SerialCommunication
{
    public enum Parity
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }
}
