/*
 * Two targets, Prod and Stage, as an enum whose underlying values are 0 and 1.
 */
namespace org.ElvoMex.Tools.Internal
{
    public enum UrlType
    {
        Prod,
        Stage
    }
}
