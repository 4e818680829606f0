/*
 * Shows one symbol's win amount by playing a scale and a move animation together. The scale stops
 * at 90% of the move's delay plus duration, so it ends just before the move does. Symbol is the
 * key FruitPlayerWin uses to find this sector.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC.Player
{
    public class FruitWinSectorSum : MonoBehaviourTool
    {
        [SerializeField] private AxAnim _scale;
        [SerializeField] private AxAnimBlend _move;
        [SerializeField] private TMP_Text _text;
        [SerializeField] private int _symbol;

        public int Symbol => _symbol;

        public void Play(long sum)
        {
            // Resets the speed to normal before each show.
            UpdateSpeed(1f);
            _text.text = GameUtils.FormatValue(sum);
            _scale.Play();
            _move.Play();
            // Example: a move with Time 0.5 and Delay 0.1 gives a wait of (0.5 + 0.1) × 0.9 = 0.54
            // s.
            Path = CPath.Create()
                .Wait((_move.Time + _move.Delay) * 0.9f)
                .Action(() => _scale.Stop());
        }

        public void UpdateSpeed(float speed)
        {
            _scale.SpeedRate = speed;
            _move.SpeedRate = speed;
        }
    }
}
