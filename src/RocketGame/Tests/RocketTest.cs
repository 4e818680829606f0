/*
 * Declares an empty component deriving from MonoBehaviourTool with no members of its own.
 */
using SolreTec.Common.Device;
using org.ElvoMex.Core;
using org.ElvoMex.Components.Pilot;
using org.ElvoMex.Core.Components.App;
using org.ElvoMex.Core.Networking.ModuleGame;

namespace RocketGame.Tests {

    public class RocketTest : MonoBehaviourTool {

    }
}
