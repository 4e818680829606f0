/*
 * Platforms the system can run on. Undefined is the default value 0.
 */
namespace SolreTec.Common.SystemSrc
{
    public enum ESystemType
    {
        Undefined,
        Win,
        Lin,
        Mac,
        N200,
        Android,
        WebGL
    }
}
