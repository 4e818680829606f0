using log4net;
using org.ElvoMex.Tools.Internal;

namespace SolreTec.Common.Internal.LocalServer
{
    /// <summary>
    /// Stands in for the game server's connection in demo play: always connected, so Connect does nothing;
    /// Disconnect only raises Disconnected.
    /// </summary>
    public class LocalTcpTransport : TcpTransport
    {
        public LocalTcpTransport(TcpConfig config, ILog log) : base(config, log)
        {
        }

        public override bool Connected => true;

        public override void Connect()
        {
        }
    }
}
