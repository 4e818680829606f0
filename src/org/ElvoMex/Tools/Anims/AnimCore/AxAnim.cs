using UnityEngine;

namespace org.ElvoMex.Tools.Anims.AnimCore
{
    /// <summary>
    /// An animation the scene describes. Nothing is drawn, so playing, stopping and resetting
    /// change nothing that can be seen.
    /// </summary>
    public class AxAnim : MonoBehaviour
    {
        public float SpeedRate { get; set; } = 1f;

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void ResetThis()
        {
        }
    }
}
