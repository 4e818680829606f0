/*
 * Handler delegate with one typed argument, used by Binder's AutoBind<T>.
 */
namespace org.ElvoMex.Core
{
    public delegate void DEventMethod<T>(T arg);
}
