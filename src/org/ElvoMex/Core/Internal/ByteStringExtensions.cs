using System;
using Google.Protobuf;

namespace org.ElvoMex.Core.Internal
{
    public static class ByteStringExtensions
    {
        /// <summary>
        /// Lower-case hex text of the bytes, two digits per byte (device token, MAC keys).
        /// </summary>
        public static string ToKeyString(this ByteString bytes) => Convert.ToHexStringLower(bytes.Span);
    }
}
