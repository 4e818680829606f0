using System;
using Google.Protobuf;

namespace org.ElvoMex.Tools.Internal
{
    public static class InternalUtils
    {
        /// <summary>
        /// Returns the trx itself, or a new unique one (GUID bytes) when it is null or empty.
        /// </summary>
        public static ByteString CheckAndGetTrx(this ByteString trx)
            => trx == null || trx.IsEmpty ? ByteString.CopyFrom(Guid.NewGuid().ToByteArray()) : trx;
    }
}
