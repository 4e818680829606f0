/*
 * Asset holding one sprite array per player colour, looked up through the colour that DeviceUtils
 * assigns to a player index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents.Colors;
using UnityEngine;

namespace FruitSlots._SRC {
    [CreateAssetMenu(menuName = "EvleNor/Players/PlayerColorSpritesCollection",
        fileName = "PlayerColorSpritesCollection")]
    public class PlayerSpritesCollection : ScriptableObject {
        [SerializeField] private List<PlayerColorData<Sprite[]>> _items;

        /// <summary>
        /// Fills the list only when it is null or empty, so configured data is kept. It adds one
        /// entry per colour except None, then None last, all with null sprites.
        /// </summary>
        public void Awake() {
            if (_items != null && _items.Count != 0)
                return;
            _items = new List<PlayerColorData<Sprite[]>>();
            foreach (EPlayerColor color in Enum.GetValues(typeof(EPlayerColor))) {
                if (color == EPlayerColor.None)
                    continue;
                _items.Add(new PlayerColorData<Sprite[]>(color, null));
            }

            _items.Add(new PlayerColorData<Sprite[]>(EPlayerColor.None, null));
        }

        public Sprite[] GetSprite(int playerIndex) {
            // Returns null when no entry matches the colour for the index, or when the matching
            // entry has no sprites.
            return _items
                .FirstOrDefault(c => c.Type == DeviceUtils.GetPlayerColorAtIndex(playerIndex))
                ?.Data;
        }

        public Sprite[] GetSprite(APlayerDevice device, Sprite[] def = null) {
            // A null device returns def without a lookup. A known device whose entry has no
            // sprites still returns null, not def.
            return device != null ? GetSprite(device.PlayerIndex) : def;
        }
    }
}
