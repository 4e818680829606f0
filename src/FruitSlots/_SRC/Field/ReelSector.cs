using System.Collections.Generic;
using org.ElvoMex.Core;
using UnityEngine;
using UnityEngine.UI;

namespace FruitSlots._SRC.Field
{
    /// <summary>
    /// A wheel tile (FieldSector) with its symbol's icon (ReelsConfig), its jackpot mark and a mark for each
    /// visible seat that bets on its symbol. The idle highlight lasts SectorConfig.HighlightIdleTime, open and
    /// close together.
    /// </summary>
    public class ReelSector : FieldSector
    {
        [SerializeField] private ReelsConfig _config;
        /// <summary>The tile's icon, FieldSector's too.</summary>
        [SerializeField] private Image _icon;
        [SerializeField] private GameObject _jackpotMark;
        /// <summary>By seat, seat 1 first.</summary>
        [SerializeField] private GameObject[] _playerMarks;

        private readonly HashSet<int> _players = new();

        public EFruitsType CurrentType => currentType;

        public void Initialize(EFruitsType type, int jackpotId)
        {
            currentType = type;
            IsLucky = type >= EFruitsType.LuckyBlue;
            _icon.sprite = _config.iconSprites[(int)type];
            _jackpotMark.SetActive(jackpotId != 0);
        }

        public void AddPlayer(int playerIndex)
        {
            _players.Add(playerIndex);
            ChangePlayerVisible();
        }

        public void RemovePlayer(int playerIndex)
        {
            _players.Remove(playerIndex);
            ChangePlayerVisible();
        }

        public void ChangePlayerVisible()
        {
            for (var i = 0; i < _playerMarks.Length; i++)
                _playerMarks[i].SetActive(_players.Contains(i + 1) && Model.GetBool($"P{i + 1}PlayerVisible"));
        }

        public void PlayLight() => Highlight();

        public void PlayWinEffect()
        {
            Log.Debug($"Wheel sector {name} {currentType} wins");
            Forever();
        }

        public void PlayIdleLight(float timeOpen, float timeClose) => SetHighlight(true);
    }
}
