/*
 * TCP address and port of a server, as plain settable properties.
 */
namespace org.ElvoMex.Core
{
    public class ServerDataConnection
    {
        public string AddressTcp { get; set; }
        public int PortTcp { get; set; }
    }
}
