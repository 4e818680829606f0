/*
 * Test widget for one player that shows the player number and a jackpot mark, green when enabled
 * and red when not.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Utils;
using ZalmeNo.Internal.Proto.QuadaNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame._SRC.PilotCommon.Test
{
    public class TestCjpPlayer : MonoBehaviourPath
    {
        /// <summary>
        /// Stays -1 until Init assigns a player.
        /// </summary>
        public int PlayerIndex { get; private set; } = -1;

        [SerializeField] private TMP_Text _text;
        [SerializeField] private Image _image;

        private bool _enableJp = false;

        public bool EnableJP
        {
            get { return _enableJp; }
            set
            {
                // Text and colour are set on every assignment, even an unchanged one, so setting
                // the flag also refreshes the display.
                _text.text = value ? $"Player {PlayerIndex} [JP]" : $"Player {PlayerIndex}";
                _image.color = value ? Color.green : Color.red;
                _enableJp = value;
            }
        }

        public void Init(int player)
        {
            PlayerIndex = player;
            // Resets the flag so the label shows the new player index without the jackpot mark.
            EnableJP = false;
        }
    }
}
