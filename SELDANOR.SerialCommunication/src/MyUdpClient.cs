/*
 * Subclasses UdpClient without adding behaviour; its constructors forward to the base, optionally
 * with a local port.
 */
using System.Net.Sockets;

namespace SELDANOR.SerialCommunication
{
    public class MyUdpClient : UdpClient
    {
        public MyUdpClient() : base()
        {

        }

        public MyUdpClient(int Port) : base(Port)
        {
            
        }
    }
}
