/*
 * Two kinds of per-player sector views, both reading model fields keyed by Index and refreshing on
 * change events and on bind. FruitPlayerSector checks whether its sector id is the model's
 * selected sector and whether it is in the active-sectors list. It caches both flags, calls the
 * subclass hooks only when a flag changes, and passes clicks to PlayClick only for an active
 * sector with a matching id. FruitPlayerSectorBetCount shows the player's bet count for one fruit
 * type as two digits, animating only when the number changes.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC.Sectors
{
    public abstract class FruitPlayerSector : AIndexedBinder
    {
        /// <summary>
        /// Compared against the model's selected sector and its active-sector list.
        /// </summary>
        [SerializeField] private int _sectorId;
        [SerializeField] private AxAnim _selectorEnable;

        /// <summary>
        /// Both flags start false. A sector that is inactive at first bind therefore gets no
        /// SetInactiveState call, and one that is not selected gets no selector Stop.
        /// </summary>
        private bool _isAlreadyActive;
        private bool _isAlreadySelect;

        public bool IsAlreadyActive => _isAlreadyActive;
        public bool IsAlreadySelect => _isAlreadySelect;
        public int SectorId => _sectorId;

        protected abstract void PlayClick();
        protected abstract void SetInactiveState();
        protected abstract void SetActiveState();

        public FruitPlayerSector()
        {
            // Re-reads both fields when the object is enabled; the cached flags keep this from
            // replaying the hooks when nothing changed.
            AddEnable(OnEnableThis);
        }

        protected override void Bind()
        {
            Model.EventManager.Bind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "SelectSector")), OnSelectSectorChanged);
            Model.EventManager.Bind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "ActiveSectors")), OnActiveSectorsChanged);
            Model.EventManager.Bind<int>(SolreTec.CommonUtils.Event(Index, "ClickSector"), OnClickSector);
            // Applies the current model state immediately instead of waiting for the first change
            // event.
            OnSelectSectorChanged();
            OnActiveSectorsChanged();
        }

        protected override void Unbind()
        {
            Model.EventManager.UnBind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "SelectSector")), OnSelectSectorChanged);
            Model.EventManager.UnBind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "ActiveSectors")), OnActiveSectorsChanged);
            Model.EventManager.UnBind<int>(SolreTec.CommonUtils.Event(Index, "ClickSector"), OnClickSector);
        }

        private void OnEnableThis() {
            OnSelectSectorChanged();
            OnActiveSectorsChanged();
        }

        private void OnSelectSectorChanged()
        {
            // A missing field reads as -1, which matches no sector as long as sector ids are
            // non-negative.
            var isSelected = Model.GetInt(SolreTec.CommonUtils.Field(Index, "SelectSector"), -1) == _sectorId;
            if (isSelected == _isAlreadySelect) return;
            _isAlreadySelect = isSelected;
            SetSelector(isSelected);
        }

        private void OnActiveSectorsChanged()
        {
            // A missing list counts as empty, so the sector is treated as inactive.
            var isActive = Model.GetList<int>(SolreTec.CommonUtils.Field(Index, "ActiveSectors"), new List<int>()).Contains(_sectorId);
            if (isActive == _isAlreadyActive) return;
            _isAlreadyActive = isActive;
            if (isActive)
                SetActiveState();
            else
                SetInactiveState();
        }

        private void OnClickSector(int sector)
        {
            // Clicks for other sectors, or for this one while it is inactive, are ignored.
            if (sector != _sectorId || !_isAlreadyActive) return;
            PlayClick();
        }

        /// <summary>
        /// Virtual so subclasses can change how the selection is shown.
        /// </summary>
        protected virtual void SetSelector(bool isEnable)
        {
            if (isEnable)
                _selectorEnable.Play();
            else
                _selectorEnable.Stop();
        }
    }

    public class FruitPlayerSectorBetCount : AIndexedBinder
    {
        [SerializeField] private EFruitsType _fruitsType;
        [SerializeField] private AxAnim _changeValueAnim;
        [SerializeField] private TMP_Text _valueText;

        /// <summary>
        /// -1 marks that nothing has been shown yet, so the first count found for the fruit type
        /// always differs and is written with the animation.
        /// </summary>
        private int _currentBets = -1;

        protected override void Bind()
        {
            base.Bind();
            Model.EventManager.Bind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "PlayerBets")), OnPlayerBetsChanged);
            OnPlayerBetsChanged();
        }

        protected override void Unbind()
        {
            base.Unbind();
            Model.EventManager.UnBind(Constants.OnChanged(SolreTec.CommonUtils.Field(Index, "PlayerBets")), OnPlayerBetsChanged);
        }

        private void OnPlayerBetsChanged()
        {
            var bets = Model.Get(SolreTec.CommonUtils.Field(Index, "PlayerBets"), new Dictionary<EFruitsType, int>());
            // With no entry for the fruit type, the text is set to 00 without animation on every
            // change event. With an entry, the text changes and animates only if the count differs
            // from the one shown.
            if (bets.TryGetValue(_fruitsType, out var betNum))
            {
                if (_currentBets != betNum)
                    SetNewValue(betNum, true);
            }
            else
                SetNewValue(0, false);
        }

        private void SetNewValue(int newValue, bool playAnim)
        {
            if (playAnim)
                _changeValueAnim.Play();
            _currentBets = newValue;
            // The "00" format pads to two digits: 7 shows as 07, 123 as 123.
            _valueText.text = $"{newValue:00}";
        }
    }
}
