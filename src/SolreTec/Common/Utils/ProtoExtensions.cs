/*
 * Turns any protobuf message into indented JSON, using one shared formatter built once with
 * default settings.
 */
using Google.Protobuf;

namespace SolreTec.Common.Utils
{
    public static class ProtoExtensions
    {
        private static readonly JsonFormatter Formatter = new(JsonFormatter.Settings.Default.WithIndentation());

        public static string ToStringAsFormattedJson(this IMessage message) => Formatter.Format(message);
    }
}
