using log4net;
using org.ElvoMex.Tools;
using UnityEngine.SceneManagement;

namespace SolreTec.Common.GameComponents
{
    /// <summary>
    /// Base of a game's restart handling: subclasses bind the restart event and reload the scene.
    /// </summary>
    public class RestartEventController : org.ElvoMex.Core.Binder
    {
        protected ILog Log { get; } = LogManager.GetLogger("GAME");

        protected void ChangeScene() => SceneLogger.ChangeScene(SceneManager.GetActiveScene().name);
    }
}
