/*
 * Asset that maps each game type to a prefab, which is looked up by type at runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SolreTec.Common.StellarPrefabs
{
    [CreateAssetMenu(menuName = "ZalmeNo/Common/GamePrefabCollection", fileName = "GPC_")]
    public class GamePrefabCollection : ScriptableObject
    {
        [SerializeField] private List<GamePrefabData> _items;

        private void Awake()
        {
            // An asset that already has entries keeps them. An empty or missing list is filled
            // with one entry per enum value, each with no prefab assigned.
            if (_items is {Count: > 0}) return;
            _items = new List<GamePrefabData>();
            foreach (var t in Enum.GetValues(typeof(EGameType)))
            {
                _items.Add(new GamePrefabData((EGameType) t, null));
            }
        }


        /// <summary>
        /// Returns the first matching entry's prefab, or null when the type has no entry or no
        /// prefab assigned.
        /// </summary>
        public GameObject GetObject(EGameType type)
        {
            var result = _items.FirstOrDefault(c => c.GameType == type);
            return result?.Prefab;
        }

        /// <summary>
        /// Replaces the Unknown entry with a new one at index 0 that reuses the Rocket prefab, or
        /// null if there is no Rocket entry. When no Unknown entry exists, Remove removes nothing.
        /// </summary>
        private void SetRocketAsDefault()
        {
            var defaultItemData = _items.FirstOrDefault(i => i.GameType == EGameType.Unknown);
            var rocketItemData = _items.FirstOrDefault(i => i.GameType == EGameType.Rocket);
            _items.Remove(defaultItemData);
            _items.Insert(0, new GamePrefabData(EGameType.Unknown, rocketItemData?.Prefab));
        }
    }

    [Serializable]
    public class GamePrefabData
    {
        [SerializeField] private EGameType _gameType;
        [SerializeField] private GameObject _prefab;
        public EGameType GameType => _gameType;
        public GameObject Prefab => _prefab;

        public GamePrefabData(EGameType gameType, GameObject prefab)
        {
            _gameType = gameType;
            _prefab = prefab;
        }

        public GamePrefabData Clone()
        {
            return new GamePrefabData(_gameType, _prefab);
        }
    }
}
