using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// The frame of the TCP protocol, the same in both directions: a 4-byte big-endian length of what
    /// follows, one flag byte (1 = the payload is GZip-compressed, 0 = plain), then the protobuf payload.
    /// </summary>
    public static class TcpFraming
    {
        public static void Write(Stream stream, byte[] payload, bool compress)
        {
            if (compress)
            {
                var packed = new MemoryStream();
                using (var gzip = new GZipStream(packed, CompressionLevel.Fastest))
                    gzip.Write(payload);
                payload = packed.ToArray();
            }

            var frame = new byte[payload.Length + 5];
            BinaryPrimitives.WriteInt32BigEndian(frame, payload.Length + 1);
            frame[4] = compress ? (byte)1 : (byte)0;
            payload.CopyTo(frame, 5);
            stream.Write(frame);
        }

        /// <summary>
        /// Reads one frame and returns its payload, unpacked; null when the stream ends between frames.
        /// </summary>
        public static byte[] Read(Stream stream)
        {
            var header = new byte[5];
            var read = stream.ReadAtLeast(header, header.Length, false);
            if (read == 0)
                return null;
            if (read < header.Length)
                throw new EndOfStreamException();

            var payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header) - 1];
            stream.ReadExactly(payload);
            if (header[4] == 0)
                return payload;

            using var gzip = new GZipStream(new MemoryStream(payload), CompressionMode.Decompress);
            var plain = new MemoryStream();
            gzip.CopyTo(plain);
            return plain.ToArray();
        }
    }
}
