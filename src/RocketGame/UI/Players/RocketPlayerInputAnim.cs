/*
 * Plays its assigned animation each time Show is called, as feedback for device button presses.
 */
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;

namespace RocketGame.UI.Players
{
    public class RocketPlayerInputAnim : MonoBehaviour
    {
        [SerializeField] private AxAnim anim;

        public void Show()
        {
            anim.Play();
        }
    }
}
