/*
 * Bet-phase rocket that slides sideways instead of up, with its start fire lit only when the
 * fly-out begins rather than at bet start. It also puts back the rocket image's original scale
 * whenever the state stops.
 */
using RocketGame.UI;
using RocketGame.UI.State;
using SolreTec.Common.Enums;
using ZalmeNo.Internal.Proto.QuadaNia;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Extensions;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;

namespace RocketGame.Preparing {

    public class BetStateWithDelayedEffect : RocketBetState {
        
        [SerializeField] protected float _moveSpeedRate;
        [SerializeField] protected RectTransform _rocketImage;
        
        protected Vector3 _defaultScale;

        /// <summary>
        /// The scale must be saved before base.StartThis, because that calls Stop, which restores
        /// _defaultScale.
        /// </summary>
        protected override void StartThis() {
            _defaultScale = _rocketImage.localScale;
            base.StartThis();
        }

        /// <summary>
        /// Waits until timeFlyOutStart seconds before the bet ends, lights the fire, eases the
        /// position from 0 to 1 over timeFlyOutDuration, then hides the container.
        /// </summary>
        protected override void Run(float timeToPlay) {
            Path = EasingPath.EasingCircEaseIn(CPath.Create().Wait(Mathf.Max(0, timeToPlay - timeFlyOutStart)).Action(() => {
                if (startFire != null) {
                    startFire.transform.SetParent(transform, true);
                    PlayStartFire();
                }
            }), timeFlyOutDuration, 0, 1, SetPos).Action(() => {
                container.SetActive(false);
            });
        }

        protected override void Stop() {
            _rocketImage.localScale = _defaultScale;
            base.Stop();
        }

        /// <summary>
        /// Unlike the base version, this does not play the start fire at bet start.
        /// </summary>
        protected override void SetStartState() {
            SetPos(0);
            container.SetActive(true);
        }

        /// <summary>
        /// Horizontal anchor is value × _moveSpeedRate (0.5 with a rate of 2 gives 1.0), and the
        /// vertical anchor keeps its current anchorMin.y.
        /// </summary>
        protected override void SetPos(float value) {
            rocket.anchorMin = new Vector2((Vector2.right.x * value)*_moveSpeedRate, rocket.anchorMin.y);
            rocket.anchorMax = new Vector2((Vector2.right.x * value)*_moveSpeedRate, rocket.anchorMin.y);
        }
    }
}
