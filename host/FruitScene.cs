/*
 * Builds the Fruit slots game in code as a tree of GameObjects and registers that builder for
 * EGameType.FruitsSlot. BuildFruit adds the shared parts first, then the wheel, whose 24 sectors
 * share one SectorConfig and one ReelsConfig, then the tooltips, and last one panel per seat. Each
 * seat panel is handed the tooltips list, so the list must exist before the seats are built. Set
 * writes a named member and returns its object, so values chain. FruitPart makes each component
 * and gives it blank child parts for its unset animation, digital-text and colour-fade fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FruitSlots._SRC;
using FruitSlots._SRC.Data;
using FruitSlots._SRC.Field;
using FruitSlots._SRC.FSM_Fruit;
using FruitSlots._SRC.FSM_PlayerFruit;
using FruitSlots._SRC.Player;
using FruitSlots._SRC.Sectors;
using org.ElvoMex.Tools.Anims.AnimCore;
using org.ElvoMex.Tools.Games.Common.Tools;
using SolreTec.Common;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// The Fruit slots game: main FSM, updater, info panel, loading screen, jackpots, the 24-sector wheel with
    /// its stars, the tooltips over the wheel and a panel per seat.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// The table holds the builder itself, so every call of the entry makes a fresh tree.
        /// </summary>
        static partial void RegisterFruit() => GamePrefabs[EGameType.FruitsSlot] = BuildFruit;

        private static GameObject BuildFruit()
        {
            // Inactive hands back the root and a FruitSlotMain, which this builder does not use.
            var root = Inactive("FruitSlots", out FruitSlotMain _);
            var t = root.transform;
            FruitPart<FruitGameUpdater>("Updater", t);
            FruitPart<FruitGameInfo>("Info", t);
            FruitPart<FruitsLoadingScreen>("Loading", t).Set("time", 2f).Set("loadingAnimationCurve", Curve(0, 0, 1, 1));
            var jackpots = FruitPart<JackpotManager>("Jackpots", t).transform;
            // Three controllers, Jackpot1 to Jackpot3, are children of Jackpots and go into the
            // array in that order.
            jackpots.GetComponent<JackpotManager>().Set("jackpotControllers",
                Enumerable.Range(1, 3).Select(i => FruitPart<JackpotController>($"Jackpot{i}", jackpots)).ToArray());

            var reels = FruitPart<Reels>("Reels", t).Set("_stopThreshold", 5);
            var stars = FruitPart<ReelsLuckyStarPool>("Stars", reels.transform);
            FruitPart<ReelsLuckyStar>("Star", stars.transform).gameObject.SetActive(false);
            // One config is shared by every sector. Each value goes into the hidden backing field
            // of an auto-property, named <Name>k__BackingField, so the names here must follow the
            // property names.
            var sectorConfig = new SectorConfig();
            foreach (var (field, value) in new (string, object)[]
                     {
                         ("Time", 0.3f), ("WinTime", 1f), ("HighlightIdleTime", 2.5f), ("IconScale", Curve(0, 1, 0.5f, 1.2f, 1, 1)),
                         ("WinIconScale", Curve(0, 1, 0.5f, 1.3f, 1, 1)), ("HighlightGlowEffect", Curve(0, 0, 0.5f, 1, 1, 0)),
                         ("HighlightIdleGlowEffect", Curve(0, 0, 1, 1, 2, 0)), ("ShineLocation", Curve(0, 0, 1, 1)),
                         ("ShineColor", new Gradient()), ("DefaultSectorColor", Color.white), ("HighlightSectorColor", Color.red),
                         ("NormalFrame", new Sprite { name = "NormalFrame" }), ("WinFrame", new Sprite { name = "WinFrame" })
                     })
                sectorConfig.Set($"<{field}>k__BackingField", value);
            // One blank sprite per EFruitsType value, so the array has exactly as many entries as
            // the enum.
            var reelsConfig = new ReelsConfig { iconSprites = Enum.GetValues<EFruitsType>().Select(_ => new Sprite()).ToArray() };
            reels.Set("_sectors", Enumerable.Range(0, 24).Select(i =>
            {
                var sector = FruitPart<ReelSector>($"Sector{i}", reels.transform);
                // Sectors sit on a circle of radius 400, 15 degrees apart, going clockwise from
                // the top: sector 0 at (0, 400), sector 6 at (400, 0), sector 12 at (0, -400).
                sector.transform.localPosition = new Vector3((float)Math.Sin(i * Math.PI / 12), (float)Math.Cos(i * Math.PI / 12)) * 400;
                var icon = FruitChild("Icon", sector.transform).AddComponent<Image>();
                // The same Image goes into both icon and _icon. Each sector gets one mark object
                // per seat, in seat order.
                return sector.Set("icon", icon).Set("_icon", icon).Set("sectorConfig", sectorConfig).Set("_config", reelsConfig)
                    .Set("_playerMarks", Enumerable.Range(1, Seats).Select(s => FruitChild($"Seat{s}", sector.transform)).ToArray());
            }).ToArray()).Set("_stars", stars);

            var tooltips = FruitPart<TooltipsList>("Tooltips", t);
            // Anchors and tooltips are made per seat in the same order, so index i - 1 in both
            // arrays belongs to seat i.
            tooltips.Set("_anchors", Enumerable.Range(1, Seats).Select(i => FruitChild($"Anchor{i}", tooltips.transform).transform).ToArray())
                .Set("_tooltipControllers", Enumerable.Range(1, Seats).Select(i =>
                {
                    // Each tooltip gets four blank light sprites and takes its stars from the same
                    // pool as the wheel.
                    var tooltip = FruitPart<TooltipController>($"Tooltip{i}", tooltips.transform).Set("time", 1.5f).Set("starDelay", 0.5f)
                        .Set("scaleCurve", Curve(0, 1, 0.5f, 1.2f, 1, 1)).Set("scaleCurveLight", Curve(0, 1, 0.5f, 1.1f, 1, 1))
                        .Set("lightsSprites", new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() }).Set("_starPool", stars);
                    return tooltip.Set("lights", Enumerable.Range(0, 8).Select(l => FruitChild($"Light{l}", tooltip.transform).AddComponent<Image>()).ToArray());
                }).ToArray());

            for (var seat = 1; seat <= Seats; seat++) FruitSeat(seat, t, tooltips);
            return root;
        }

        /// <summary>A seat's panel: balance and bets, the sector buttons, the win show, the risk game's card,
        /// the wait plate, the status panels and the bet's price.</summary>
        private static void FruitSeat(int seat, Transform parent, TooltipsList tooltips)
        {
            var main = FruitPart<FruitsPlayerMain>($"Seat{seat}", parent).Set("_index", seat).Set("_tooltipsList", tooltips);
            var t = main.transform;
            FruitPart<FruitPlayer>("Player", t);
            // Only fruits whose enum value is below LuckyBlue get a bet sector, in enum order. The
            // sector id is the value plus one, so the fruit with value 0 bets on sector 1.
            foreach (var fruit in Enum.GetValues<EFruitsType>().Where(f => f < EFruitsType.LuckyBlue))
            {
                var sector = FruitPart<FruitPlayerSectorBet>(fruit.ToString(), t).Set("_sectorId", (int)fruit + 1);
                FruitPart<FruitPlayerSectorBetCount>("Count", sector.transform).Set("_fruitsType", fruit);
            }

            FruitPart<FruitPlayerSectorButton>("Clear", t).Set("_sectorId", FruitButtons.Clear);
            FruitPart<FruitPlayerSectorButtonPlay>("Play", t).Set("_sectorId", FruitButtons.Play);
            FruitPart<FruitPlayerSectorButton>("Cancel", t).Set("_sectorId", AStatePlayerBaseFruit.CancelSector);
            foreach (var id in AStatePlayerBaseFruit.RiskSectors) FruitPart<FruitPlayerSectorButton>($"Risk{id}", t).Set("_sectorId", id);
            FruitPart<FruitPlayerWin>("Win", t).Set("_sumSectorsData", new List<FruitWinSectorSum>());
            FruitPart<WinPopup>("WinPopup", t);
            FruitPart<FruitPlayerRiskGameNum>("RiskCard", t);
            FruitPart<PlayerWaitPlate>("WaitPlate", t);
            FruitPart<BetTooltip>("BetCost", t);
            var status = FruitPart<FruitPlayerStatus>("Status", t).Set("_timeAnim", 0.3f)
                .Set("_openAnim", Curve(0, 0, 1, 1)).Set("_closeAnim", Curve(0, 1, 1, 0));
            // The list is built from the runtime type of FruitPlayerStatus's non-public _items
            // field, and its items from that list's generic argument. If the field is not found,
            // reading FieldType throws NullReferenceException.
            var items = (IList)Activator.CreateInstance(typeof(FruitPlayerStatus).GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic)!.FieldType);
            // Skip(1) leaves out the first status value. Every other status gets its own child
            // panel and an item listing that status alone.
            foreach (var s in Enum.GetValues<EFruitPlayerStatus>().Skip(1))
            {
                var panel = FruitChild(s.ToString(), status.transform);
                // The true argument lets Activator use a non-public parameterless constructor.
                items.Add(Activator.CreateInstance(items.GetType().GetGenericArguments()[0], true).Set("types", new List<EFruitPlayerStatus> { s })
                    .Set("panel", panel).Set("image", panel.AddComponent<Image>()).Set("color", Color.white).Set("anim", panel.AddComponent<AxAnim>()));
            }

            status.Set("_items", items);
        }

        private static GameObject FruitChild(string name, Transform parent)
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the child's local transform at its defaults.
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// A child holding a new T whose animations, digital texts and colour fades are children of their own,
        /// as the scene has them.
        /// </summary>
        private static T FruitPart<T>(string name, Transform parent) where T : Component
        {
            var part = FruitChild(name, parent).AddComponent<T>();
            // The walk covers T and each base class until it reaches a type from the engine's own
            // assembly. DeclaredOnly makes each class's fields appear once.
            for (var type = typeof(T); type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.GetValue(part) == null && (typeof(AxAnim).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(DigitalText) || f.FieldType == typeof(ColorModule)))
                    {
                        var go = FruitChild(f.Name, part.transform);
                        if (f.FieldType == typeof(ColorModule)) go.AddComponent<Image>();
                        // The field's type is known only at run time, so the generic AddComponent
                        // is closed over it by reflection.
                        f.SetValue(part, typeof(GameObject).GetMethod("AddComponent")!.MakeGenericMethod(f.FieldType).Invoke(go, null));
                    }

            return part;
        }
    }
}
