using UnityEngine;

namespace org.ElvoMex.Tools.Anims
{
    /// <summary>
    /// An animation the scene describes. Nothing is drawn, so playing changes nothing that can be
    /// seen.
    /// </summary>
    public class AxScriptableAnim : MonoBehaviour
    {
        public void Play()
        {
        }
    }
}
