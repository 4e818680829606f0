using UnityEngine;

namespace org.ElvoMex.Tools.Anims.AnimCore
{
    /// <summary>
    /// An animation that starts Delay seconds after Play and lasts Time seconds.
    /// </summary>
    public class AxAnimBlend : AxAnim
    {
        [SerializeField] private float _time = 1f;
        [SerializeField] private float _delay;

        public float Time => _time;

        public float Delay => _delay;
    }
}
