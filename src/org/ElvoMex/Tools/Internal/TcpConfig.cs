namespace org.ElvoMex.Tools.Internal
{
    public class TcpConfig
    {
        public string Host { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Requests of CompressionFromSize bytes or more are sent compressed.
        /// </summary>
        public bool Compression { get; set; }
        public int CompressionFromSize { get; set; }
    }
}
