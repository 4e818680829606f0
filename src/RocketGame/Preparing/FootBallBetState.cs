/*
 * Variant of the delayed-effect bet state whose fly-out moves linearly and never lights a start
 * fire, then hides the container.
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

    public class FootBallBetState : BetStateWithDelayedEffect {
        protected override void Run(float timeToPlay) {
            Path = EasingPath.EasingLinear(CPath.Create().Wait(Mathf.Max(0, timeToPlay - timeFlyOutStart)), timeFlyOutDuration, 0, 1, SetPos).Action(() => {
                container.SetActive(false);
            });
        }

        /// <summary>
        /// Uses the same horizontal anchor mapping as the parent.
        /// </summary>
        protected override void SetPos(float value) {
            rocket.anchorMin = new Vector2((Vector2.right.x * value)*_moveSpeedRate, rocket.anchorMin.y);
            rocket.anchorMax = new Vector2((Vector2.right.x * value)*_moveSpeedRate, rocket.anchorMin.y);
        }
    }
}
