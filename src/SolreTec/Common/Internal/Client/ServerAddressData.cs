/*
 * One resolved server endpoint: host name, IP, TCP port and measured ping in milliseconds, where 0
 * means no successful measurement.
 */
namespace SolreTec.Common.Internal.Client
{
    public class ServerAddressData
    {
        public string Address {get; set;}
        public string Ip {get; set;}
        public int Port {get; set;}
        public long Ping {get; set;}
        public override string ToString()
        {
            return $"{nameof(Address)}: {Address}, {nameof(Ip)}: {Ip}, {nameof(Port)}: {Port}, {nameof(Ping)}: {Ping}";
        }
    }
}
