/*
 * Empty interface with no members, so implementing it requires nothing.
 */
namespace org.ElvoMex.Core.Logging
{
    public interface ILog
    {
    }
}
