/*
 * Declares a component type with no members beyond those of MonoBehaviourPath.
 */
using org.ElvoMex.Core;

namespace RocketGame._SRC.PilotCommon.Test
{
    public class TestCJP : MonoBehaviourPath
    {
    }
}
