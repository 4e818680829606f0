/*
 * Keeps a game's bet and balance fields in a dynamic model. Defaults fill in missing settings, and
 * bound change handlers keep each place's bet index inside the bet array, set the place's bet from
 * it, track the highest bet and recompute each place's balance. The constructor seeds every place
 * from 1 to MaxPlayerCount and binds the per-place handlers; a bet index change flows through
 * OnBetIndexChanged into SetMaxBet.
 */
using System.Collections.Generic;
using System.Linq;
using ZalmeNo.Internal.Proto.QuadaNia;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using SolreTec.Common.Enums;
using SolreTec.Common.SystemSrc;
using SolreTec.Common.Serializers;
using UnityEngine;

namespace SolreTec.Common.GameComponents {
    public class GameModel : DynamicModel {
        private static readonly Dictionary<string, object> _defaultFields = new Dictionary<string, object>() {
            { "BetArray", new [] { 1, 2, 3, 5, 10, 20, 50, 100 } },
            { "BetIndex", 0 },
            { "Bet", 1},
            { "Balance", null },
        };
        
        /// <summary>
        /// Falls back to 10,20,30 when there is no bet array, then clamps any player's index past
        /// the end to the last entry; an index still in range takes its bet from the new array.
        /// </summary>
        public void OnBetArrayChanged() {
            int[] bets = Get<int[]>("BetArray", null);
            if (bets == null) {
                SilentSet("BetArray", new[]{10, 20, 30});
                bets =new[]{10, 20, 30};
            }
            Log.Debug("Set new bets array "+string.Join(",", bets));
            
            // Only places 1 through MaxPlayerCount (default 8) are checked, and a place with no
            // BetIndex field is skipped. Example: the array shrinks to 3 entries and P2BetIndex is
            // 5, so it becomes 2.
            for (var i = 1; i <= GetInt("MaxPlayerCount", 8); i++) {
                if (ContainsKey($"P{i}BetIndex") && GetInt($"P{i}BetIndex") > bets.Length - 1) {
                    Set($"P{i}BetIndex", bets.Length - 1);
                } else if (ContainsKey($"P{i}BetIndex")) {
                    Refresh($"P{i}BetIndex");
                }
            }
        }

        /// <summary>
        /// Wraps the index instead of clamping it: with bets {1, 2, 3}, index 3 becomes 0 and index
        /// -1 becomes 2. Those branches only correct the index and return, so neither Bet nor
        /// MaxCurrentPlayerBet is set in that call.
        /// </summary>
        private void OnBetIndexChanged(int index) {
            var betIndex = GetInt($"P{index}BetIndex");
            var bets = GetArrayOfInt("BetArray", new[]{10, 20, 30});
            // An empty array leaves the index and the bet untouched.
            if (bets.Length == 0) {
                org.ElvoMex.Core.Log.Error("BetArray count == 0");
                return;
            }
            if (betIndex >= bets.Length) {
                Set($"P{index}BetIndex", 0);
                return;
            }

            if (betIndex < 0) {
                Set($"P{index}BetIndex", bets.Length - 1);
                return;
            }
            
            Set($"P{index}Bet", bets[betIndex]);
            SetMaxBet();
        }
        
        /// <summary>
        /// The place's balance is its real balance plus its offset, e.g. 500 + 20 = 520.
        /// </summary>
        private void OnBalanceOffsetChanged(int i) {
            Set(CommonUtils.Field(i, "Balance"), GetLong(CommonUtils.Field(i, "BalanceReal"))+GetLong(CommonUtils.Field(i, "BalanceOffset")));
        }

        /// <summary>
        /// Reads the bets of places 0 through 9, a fixed ten regardless of MaxPlayerCount, and
        /// stores their maximum.
        /// </summary>
        public void SetMaxBet() {
            var bets = new List<int>();
            for (var i = 0; i < 10; i++) {
                bets.Add(Get<int>($"P{i}Bet"));
            }
            Set("MaxCurrentPlayerBet", bets.Max());
        }
        
        /// <summary>
        /// Given fields take precedence over the defaults. Each place starts at index 0 with the
        /// first bet, and the copied index gives each handler its own place number.
        /// </summary>
        public GameModel(Dictionary<string, object> ext) : base(DictionaryHelper.UnionDictionaries(ext, _defaultFields)) {
            EventManager.Bind("OnBetArrayChanged", OnBetArrayChanged);
            for (int i = 1; i <= GetInt("MaxPlayerCount", 8); i++) {
                Set($"P{i}BetIndex", 0);
                Set($"P{i}Bet", Get<int[]>("BetArray")[0]);
                var index = i; 
                EventManager.Bind($"OnP{i}BetIndexChanged", () => OnBetIndexChanged(index));
                EventManager.Bind($"OnP{i}BalanceOffsetChanged", () => OnBalanceOffsetChanged(index));
            }
        }
    }
}
