/*
 * Shows a level label, a gradient and a sound as the multiplier climbs in the Play phase. A table
 * of nine levels gives each level a threshold, and StartThis sets each MaxKf to the next level's
 * Kf. ApplyState moves up one level per update once the value reaches MaxKf, and the Bet phase
 * drops back to level 0. RefreshLevel acts only on a real level change and plays the rise
 * animation and sound only for levels above 0.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Tools.Anims.AnimCore;
using RocketGame.PilotCommon.UI;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace RocketGame.UI.State
{
    public class KfStatus : ARocketStateBehaviour
    {
        [SerializeField] private GameObject[] gradients;
        [SerializeField] private TMP_Text tLabel;
        [SerializeField] private AxAnim upStateAnim;

        private List<KfStatusData> _statusDatas;
        private KfStatusData _currentKfStatus;
        private int _level;

        #region Init

        public KfStatus()
        {
            // Gradient indexes the gradients array, with -1 meaning none, so the array needs at
            // least three objects.
            _statusDatas = new List<KfStatusData>() {
                new KfStatusData() { Level = 0, Gradient = -1, Kf = 0 },
                new KfStatusData() { Level = 1, Gradient = 0,  Kf = 300 },
                new KfStatusData() { Level = 2, Gradient = 1,  Kf = 600 },
                new KfStatusData() { Level = 3, Gradient = 1,  Kf = 1200 },
                new KfStatusData() { Level = 4, Gradient = 2,  Kf = 2000 },
                new KfStatusData() { Level = 5, Gradient = 2,  Kf = 5000 },
                new KfStatusData() { Level = 6, Gradient = 2,  Kf = 10000 },
                new KfStatusData() { Level = 7, Gradient = 2,  Kf = 20000 },
                new KfStatusData() { Level = 8, Gradient = 2,  Kf = 50000 }
            };

            // Starting at -1 lets the first SetKfStatusData(0) pass the equality check and set the
            // label and gradients, without the rise effects.
            _level = -1;
            AddStart(StartThis);
        }

        void StartThis()
        {
            SetKfStatusData(0);
            
            for (int i = 0; i < _statusDatas.Count; i++)
            {
                // Level 1 gets MaxKf 600 and the last level gets 9999999. Level 0 gets 300, so a
                // value of 300 already moves to level 1.
                _statusDatas[i].MaxKf = i + 1 < _statusDatas.Count ? _statusDatas[i + 1].Kf : 9999999;
            }
        }
        
        #endregion
        
        #region Types

        protected override void SetBetStatus()
        {
            SetKfStatusData(0);
        }

        protected override void SetPlayStatus()
        {
        }

        protected override void SetLoseStatus()
        {
        }

        #endregion

        #region Base

        protected override void ApplyState(PPilotState state)
        {
            base.ApplyState(state);

            if (state.GameState != PEventGameState.Play) return;

            if (state.Value >= _currentKfStatus.MaxKf)
            {
                // The level rises one step per update. A jump from 250 to 700 reaches level 1 now,
                // and level 2 on the next update that is still at 600 or more.
                SetKfStatusData(_currentKfStatus.Level + 1);
            }
        }

        void SetKfStatusData(int index)
        {
            if (index >= _statusDatas.Count)
            {
                // Clamping keeps the top level, after which RefreshLevel returns early.
                index = _statusDatas.Count - 1;
            }
            
            _currentKfStatus = _statusDatas[index];

            RefreshLevel();
        }
        
        

        void RefreshLevel()
        {
            if (_level == _currentKfStatus.Level)
            {
                return;
            }
            
            if (_currentKfStatus.Level > _level && _currentKfStatus.Level > 0)
            {
                upStateAnim.Play();
                // The sound depends on the new level's gradient: 0 for level 1, 1 for levels 2 and
                // 3, and 2 for higher levels.
                switch (_currentKfStatus.Gradient)
                {
                    case 0:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "popup_good");
                        break;
                    case 1:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "popup_awesome");
                        break;
                    case 2:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "popup_outstanding");
                        break;
                }
            }

            _level = _currentKfStatus.Level;
            // The label key is built from the level number, and level 0 shows no label.
            tLabel.text = _level > 0 ? Text.Get($"app.game.kf_status.level_{_level}") : "";

            gradients.ForEach(g => g.SetActive(false));
            
            if (_currentKfStatus.Gradient >= 0)
            {
                gradients[_currentKfStatus.Gradient].SetActive(true);
            }
        }

        #endregion

        #region Types

        class KfStatusData
        {
            public int Level;
            public int Gradient;
            public ulong Kf;
            public ulong MaxKf;
        }
        
        #endregion
    }
}
