/*
 * Bet sector that reacts to per-player win events. When the announced list of winning sector ids
 * contains this sector's id, it plays the win animation and particle effect, then hides them after
 * _timeToStopWin seconds on its path. Click feedback is empty, and the base class's active and
 * inactive states are mapped onto the active animation.
 */
using System.Collections.Generic;
using FruitSlots._SRC.Sectors;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using UnityEngine;

namespace FruitSlots._SRC
{
    public class FruitPlayerSectorBet : FruitPlayerSector
    {
        [SerializeField] private AnimCore.AxAnim _activeAnim;
        [SerializeField] private AnimCore.AxAnim _winAnim;
        [SerializeField] private ParticleSystem _winEffect;
        [SerializeField] private float _timeToStopWin = 1f;

        protected override void Bind()
        {
            base.Bind();
            // The win handler receives the list of winning sector ids as the event argument,
            // wrapped in a typed delegate.
            Model.EventManager.Bind(CommonUtils.Event(Index, "OnPlayWinSector"), new DEventMethod<List<int>>(OnPlayWinSector));
            Model.EventManager.Bind(CommonUtils.Event(Index, "OnHideWinSector"), OnHideWinSector);
        }

        protected override void Unbind()
        {
            base.Unbind();
            Model.EventManager.UnBind(CommonUtils.Event(Index, "OnPlayWinSector"), new DEventMethod<List<int>>(OnPlayWinSector));
            Model.EventManager.UnBind(CommonUtils.Event(Index, "OnHideWinSector"), OnHideWinSector);
        }

        protected override void PlayClick() { }
        
        /// <summary>
        /// Also resets the win animation, so an inactive sector shows no leftover win look.
        /// </summary>
        protected override void SetInactiveState()
        {
            _winAnim.ResetThis();
            _activeAnim.Stop();
        }

        protected override void SetActiveState()
        {
            _activeAnim.Play();
        }

        private void OnPlayWinSector(List<int> winSectors)
        {
            // Sectors missing from the list keep their state. The queued hide runs after
            // _timeToStopWin unless the path is replaced first.
            if (winSectors.Contains(SectorId))
            {
                _winAnim.Play();
                _winEffect.Play();
                
                Path = CPath.Create().Wait(_timeToStopWin).Action(OnHideWinSector);
            }
        }

        /// <summary>
        /// Also bound directly to the OnHideWinSector event, so a win can be hidden before its
        /// timer ends.
        /// </summary>
        private void OnHideWinSector()
        {
            _winEffect.Stop();
            _winAnim.Stop();
        }
    }
}
