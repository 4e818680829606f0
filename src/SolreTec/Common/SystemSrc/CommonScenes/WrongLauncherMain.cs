/*
 * Quits the application through a single AddOne call scheduled with a value of 1.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Common.SystemSrc.CommonScenes
{
    public class WrongLauncherMain : MonoBehaviourTool
    {
        public WrongLauncherMain()
        {
            AddOne(Exit, 1);
        }

        public void Exit()
        {
            Application.Quit();
        }
    }
}
