/*
 * Plays the win presentation for one player. On "WinShow" it writes the total as "+sum", waits,
 * shows a fader, the sum and a per-symbol sum for each winning place, then hides them and bursts
 * coins. The sequence lives in _path, which UpdateThis advances each frame by deltaTime scaled by
 * _currentSpeed. "WinStop" therefore speeds up the rest of the show, and "WinHardStop" cuts it
 * off. SumSectors is built in StartThis from the serialized list, keyed by symbol, and must exist
 * before a win arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using ZalmeNo.Internal.Proto.QuadaNia;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC.Player
{
    public class FruitPlayerWin : AIndexedBinder
    {
        [SerializeField] private float _showWinDelay = 0.75f;
        [SerializeField] private float _showWinTime = 0.5f;

        [SerializeField] private AxAnim _faderAnim;
        [SerializeField] private AxAnim _winSumAnim;
        
        [SerializeField] private TMP_Text _winSum;
        
        [SerializeField] private List<FruitWinSectorSum> _sumSectorsData;
        [SerializeField] private ParticleSystem _coinsEffect;
        
        [SerializeField] private float _fastSpeed = 3f;
        
        private long _currentWin;
        private float _currentSpeed = 1f;
        /// <summary>
        /// Built in StartThis. A duplicate Symbol in _sumSectorsData makes ToDictionary throw, and
        /// places whose symbol has no entry are skipped in OnShowWin.
        /// </summary>
        private Dictionary<int, FruitWinSectorSum> SumSectors { get; set; }

        /// <summary>
        /// Kept separate from the base Path and driven by UpdateThis, so its pace follows
        /// _currentSpeed.
        /// </summary>
        private CPath _path;
        
        public FruitPlayerWin()
        {
            // Registers start and per-frame callbacks with the base class from the constructor.
            AddStart(StartThis);
            AddUpdate(UpdateThis);
        }
        
        private void StartThis()
        {
            SumSectors = _sumSectorsData.ToDictionary(s => s.Symbol, s => s);
        }
        
        protected void UpdateThis()
        {
            // Example: with _currentSpeed 3 at 60 fps, each frame advances the path by 0.05 s, so
            // a 0.75 s wait finishes in 0.25 s.
            _path?.DoUpdate(Time.deltaTime * _currentSpeed);
        }

        protected override void Bind()
        {
            base.Bind();
            Model.EventManager.Bind<PInstantFruitSlotBet>(SolreTec.CommonUtils.Event(Index, "WinShow"), OnShowWin);
            Model.EventManager.Bind(SolreTec.CommonUtils.Event(Index, "WinHardStop"), OnWinHardStop);
            Model.EventManager.Bind(SolreTec.CommonUtils.Event(Index, "WinStop"), OnWinStop);
        }

        protected override void Unbind()
        {
            base.Unbind();
            Model.EventManager.UnBind<PInstantFruitSlotBet>(SolreTec.CommonUtils.Event(Index, "WinShow"), OnShowWin);
            Model.EventManager.UnBind(SolreTec.CommonUtils.Event(Index, "WinHardStop"), OnWinHardStop);
            Model.EventManager.UnBind(SolreTec.CommonUtils.Event(Index, "WinStop"), OnWinStop);
        }
        
        /// <summary>
        /// Builds a sample bet with total 1000 and three winning places and feeds it straight to
        /// OnShowWin.
        /// </summary>
        private void TestShowWin()
        {
            var data = new PInstantFruitSlotBet
            {
                TotalBet = 100,
                TotalWin = 1000
            };
            data.Places.Add(new[]
            {
                new PInstantFruitSlotBetPlace
                {
                    Symbol = 2,
                    Win = 100
                },
                new PInstantFruitSlotBetPlace
                {
                    Symbol = 4,
                    Win = 200
                },
                new PInstantFruitSlotBetPlace
                {
                    Symbol = 1,
                    Win = 500
                }
            });
            OnShowWin(data);
        }
        
        private void OnShowWin(PInstantFruitSlotBet win)
        {
            // Resets the speed to normal, since a previous WinStop may have left it at _fastSpeed.
            UpdateSpeeds(1f);
            // The total text is written at once, before the delay, so it is already correct when
            // _winSumAnim plays.
            SetWin((long)win.TotalWin);
            
            // After _showWinDelay the fader, the sum and each winning symbol's sum appear. After a
            // further _showWinTime they hide, and the coins burst.
            _path = CPath.Create()
                .Wait(_showWinDelay)
                .Action(() =>
                {
                    _faderAnim.Play();
                    Model.EventManager.Invoke("OnSoundManagerPlay", "sum_appear");
                    _winSumAnim.Play();
                    // Only places with a positive win and a configured sector play. For example,
                    // places for symbols 2 and 4 with wins 100 and 0 play only symbol 2's sector.
                    foreach (var place in win.Places.Where(p => p.Win > 0 && SumSectors.ContainsKey(p.Symbol)))
                        SumSectors[place.Symbol].Play((long)place.Win);
                })
                .Wait(_showWinTime)
                .Action(() =>
                {
                    _faderAnim.Stop();
                    _winSumAnim.Stop();
                    Model.EventManager.Invoke("OnSoundManagerPlay", "coins");
                    _coinsEffect.Play();
                });
        }

        private void OnWinHardStop()
        {
            // Acts only while the show is running. Replacing _path with an empty path drops the
            // remaining steps, so the coin burst and its sound never happen; sector sums already
            // playing are not stopped.
            if (_path is { IsPlaying: true })
            {
                _faderAnim.Stop();
                _winSumAnim.Stop();
                _path = CPath.Create();
            }
        }

        private void OnWinStop()
        {
            // Stops nothing; it only speeds up the remaining path, both animations and the coin
            // particles.
            UpdateSpeeds(_fastSpeed);
        }

        private void UpdateSpeeds(float speed)
        {
            _currentSpeed = speed;
            _faderAnim.SpeedRate = speed;
            _winSumAnim.SpeedRate = speed;
            // ParticleSystem.main returns a module struct whose setters write through to the
            // system, so setting simulationSpeed on the local copy takes effect.
            var main = _coinsEffect.main;
            main.simulationSpeed = speed;
        }

        private void HardSet(long value)
        {
            // Clears the base Path, not _path, and stops the balance counting sound before writing
            // the value.
            Path = null;
            Model.EventManager.Invoke("OnSoundManagerStop", "balance_count");
            SetWin(value);
        }

        private void SetWin(long value)
        {
            _currentWin = value;
            _winSum.text = "+" + GameUtils.FormatValue(_currentWin);
        }
    }
}
