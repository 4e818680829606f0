using org.ElvoMex.Core;

namespace org.ElvoMex.Tools
{
    /// <summary>
    /// A MonoBehaviourTool for components whose fields a scene serializes.
    /// </summary>
    public class SerializedMonoBehaviourTool : MonoBehaviourTool
    {
    }
}
