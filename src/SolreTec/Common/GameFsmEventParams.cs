/*
 * Name of the restart event, kept as one shared constant string.
 */
namespace SolreTec.Common
{
    public static class GameFsmEventParams
    {
        public const string OnRestartEvent = "OnRestartEvent";
    }
}
