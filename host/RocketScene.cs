/*
 * Builds the Rocket game in code as a tree of GameObjects and registers it for EGameType.Rocket.
 * BuildRocket wires the screen parts and the seats by hand first. Only then does RocketParts.Fill
 * run over every MonoBehaviour in the tree, inactive ones included. By that point everything set
 * explicitly is already non-null and is kept, while the remaining serialized fields get blank
 * objects. RocketParts supplies the helpers: UI objects, recursive filling, data lists and field
 * reads.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using RocketGame;
using RocketGame.Bg;
using RocketGame.FsmMain;
using RocketGame.FsmPlayer;
using RocketGame.KfLine;
using RocketGame.Popup;
using RocketGame.Preparing;
using RocketGame.Tests;
using RocketGame.Tools;
using RocketGame.Trajectory;
using RocketGame.UI;
using RocketGame.UI.Players;
using RocketGame.UI.State;
using SolreTec.Common;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents.GameEvent;
using SolreTec.Common.GameComponents.GameEvent.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static RocketGame.EPilotPlayerStateType;

namespace GameHost
{
    /// <summary>
    /// The Rocket game: the round (main FSM, updater, bots, restart), a seat with its panel per button panel, and
    /// the screen. What is not set here is blank, as the engine leaves missing art (RocketParts.Fill).
    /// </summary>
    public static partial class Scenes
    {
        static partial void RegisterRocket() => GamePrefabs[EGameType.Rocket] = BuildRocket;

        private static GameObject BuildRocket()
        {
            // Inactive hands back the root and its RocketGameMain, kept here so it can be given
            // the UFO drop.
            var root = Inactive("Rocket", out RocketGameMain main);
            var t = root.transform;
            root.AddComponent<RocketGameUpdater>();
            root.AddComponent<BotsEvents>();
            root.AddComponent<RocketRestartEventController>();
            // Copied by the components that spawn them; kept asleep.
            var prefabs = RocketParts.UI<RectTransform>("Prefabs", t);
            prefabs.gameObject.SetActive(false);

            // The backdrop speeds up and changes colour over its first 32 s, the rocket climbs for 5 s.
            var background = RocketParts.UI<RocketBackground>("Background", t).Set("m_SpeedCurve", Curve(0, 0, 10, 1))
                .Set("m_MultipleCurve", Curve(0, 1, 32, 32))
                .Set("m_GradientLight", new Gradient { colorKeys = new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.red, 1) } })
                .transform;
            RocketParts.UI<BackgroundStars>("Stars", background);
            RocketParts.UI<CurvedMover>("Planet", background);
            // The spawner's only item is a Star made under the sleeping Prefabs holder.
            RocketParts.UI<FlyObjectsSpawner>("FlyObjects", background).data =
                new FlyObjectSpawnData { items = new FlyObject[] { RocketParts.UI<Star>("Star", prefabs) } };
            // StartBackground is added beside the Animator, on the same object.
            var start = RocketParts.UI<Animator>("StartBackground", t).gameObject.AddComponent<StartBackground>();
            start.Set("m_TimeCurve", Curve(0, 0, 10, 1)).Set("m_FillImages", new[] { RocketParts.UI<Image>("Fill", start.transform) });
            RocketParts.UI<StartedBGObject>("Started", start.transform);

            var trajectory = RocketParts.UI<RocketTrajectory>("Trajectory", t);
            // The rocket transform is read back from the trajectory's m_Rocket field. The Fire
            // particles go under it and the KfLine follows it.
            var rocket = RocketParts.Get<RectTransform>(trajectory, "m_Rocket");
            trajectory.Set("m_Fires", new[] { RocketParts.UI<ParticleSystem>("Fire", rocket) })
                .Set("SpeedX", Curve(0, 0, 5, 1)).Set("SpeedY", Curve(0, 0, 5, 1))
                .Set("PingPongX", Curve(0, 1)).Set("PingPongY", Curve(0, 1));
            RocketParts.UI<KfLineController>("KfLine", t).Set("_targetRocket", rocket)
                .Set("_accelCurve", Curve(0, 0, 1, 1)).Set("_scaleCurve", Curve(0, 1));
            RocketParts.UI<MainKf>("MainKf", t);
            var status = RocketParts.UI<KfStatus>("KfStatus", t);
            status.Set("gradients", Enumerable.Range(0, 3).Select(i => RocketParts.UI<RectTransform>($"Gradient{i}", status.transform).gameObject).ToArray());
            RocketParts.UI<StateViewBinder>("StateView", t);
            RocketParts.UI<RocketBetState>("BetState", t);
            RocketParts.UI<RocketBetStateTimer>("BetTimer", t);
            var item = RocketParts.UI<HistoryItemTmp>("HistoryItem", prefabs);
            // Four nulls make four items in datas, each with a null first field and blank other
            // parts.
            RocketParts.Data(item, "datas", null, null, null, null);
            RocketParts.UI<HistoryListAnim>("History", t).proto = item;

            // Shown by its Init only; child 0 is the saucer.
            var ufo = RocketParts.UI<RectTransform>("UFODrop", t);
            ufo.gameObject.SetActive(false);
            RocketParts.UI<RectTransform>("UFO", ufo);
            var pool = RocketParts.UI<UFOVFXPool>("VFXPool", ufo);
            RocketParts.UI<UFODropVFX>("VFX", pool.transform).gameObject.SetActive(false);
            var drop = ufo.gameObject.AddComponent<UFODrop>();
            drop.VFXPool = pool;
            main.Set("_ufoDrop", drop);

            for (var seat = 1; seat <= Seats; seat++) BuildRocketSeat(seat, t);
            // GetComponentsInChildren with true also returns the root's own components and those
            // on inactive objects such as Prefabs and UFODrop. The array is taken before filling,
            // so components that Fill adds are not in it; Fill walks into those itself.
            foreach (var c in t.GetComponentsInChildren<MonoBehaviour>(true)) RocketParts.Fill(c, c.transform);
            return root;
        }

        /// <summary>
        /// A seat: its player FSM and its panel, whose balance text the count-up animates too.
        /// </summary>
        private static void BuildRocketSeat(int index, Transform parent)
        {
            var seat = RocketParts.UI<RocketPlayerMain>($"Seat{index}", parent).Set("_index", index);
            var panel = RocketParts.UI<RocketPlayer>("Panel", seat.transform);
            seat.Set("_rocketPlayer", panel);
            var p = panel.transform;
            // One Balance text is shared: the cache setter and the count-up both write to it.
            var balance = RocketParts.UI<TextMeshProUGUI>("Balance", p);
            var timer = RocketParts.UI<RocketPlayerTimer>("Timer", p);
            // Three timer entries, each holding a state list in its first field: WaitPlay and
            // Lose; Win, WinInfo and Grab; Empty, Ready, Play and Jp.
            RocketParts.Data(timer, "states", RocketParts.Types(WaitPlay, Lose), RocketParts.Types(Win, WinInfo, Grab),
                RocketParts.Types(Empty, Ready, Play, Jp));
            var popups = RocketParts.UI<PlayerPopupController>("Popups", p);
            // One popup per EGameEventType value, in enum order, each named after its value and
            // switched off.
            popups.Set("_popups", Enum.GetValues<EGameEventType>().Select(e =>
            {
                var popup = RocketParts.UI<PlayerScriptableAnimPopup>(e.ToString(), popups.transform);
                popup.gameObject.SetActive(false);
                return (APlayerPopup)popup;
            }).ToArray());
            panel.Set("timer", timer).Set("popups", popups)
                .Set("tBalance", RocketParts.UI<TextMPCacheSetter>("BalanceCache", p).Set("_text", balance))
                .Set("tBalanceAnim", RocketParts.UI<RocketTextAnimCounterMP>("BalanceAnim", p).Set("text", balance));
            RocketParts.UI<RocketGrab>("Grab", p);
            var filling = RocketParts.UI<RocketPlayerFilling>("Filling", p);
            // Filling gets three items and the top panel five, one state list or state per item,
            // in the order given.
            RocketParts.Data(filling, "items", RocketParts.Types(WaitPlay, Play), RocketParts.Types(Win, WinInfo), RocketParts.Types(Lose));
            var top = RocketParts.UI<RocketPlayerTopPanel>("TopPanel", p);
            RocketParts.Data(top, "panels", Ready, WaitPlay, Play, Win, Lose);
            (filling.openAnim, filling.closeAnim, filling.timeAnim) = (Curve(0, 0, 1, 1), Curve(0, 1, 1, 0), .2f);
            (top.openAnim, top.closeAnim, top.timeAnim) = (Curve(0, 0, 1, 1), Curve(0, 1, 1, 0), .2f);
            RocketParts.UI<PlayerAnchor>("Anchor", p);
            var buttons = RocketParts.UI<DebugBtns>("DebugBtns", p);
            // One Button per ECustomInputCode value, named after that value.
            buttons.btns = Enum.GetValues<ECustomInputCode>().Select(c => RocketParts.UI<Button>(c.ToString(), buttons.transform)).ToArray();
        }

        private static class RocketParts
        {
            /// <summary>
            /// Fill stops walking base classes on reaching this assembly, so the engine's own
            /// fields are never touched.
            /// </summary>
            private static readonly Assembly Engine = typeof(UnityEngine.Object).Assembly;
            /// <summary>
            /// DeclaredOnly gives each class only its own fields, so walking the base classes
            /// visits every field once.
            /// </summary>
            private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            /// <summary>
            /// A UI object (with a RectTransform) under parent, holding a new T.
            /// </summary>
            public static T UI<T>(string name, Transform parent) where T : Component
            {
                var go = new GameObject(name);
                // The RectTransform replaces the plain Transform before parenting, so the object
                // is a UI element from the start.
                go.AddComponent<RectTransform>();
                go.transform.SetParent(parent, false);
                return go.AddComponent<T>();
            }

            /// <summary>
            /// Blank parts for the target's unset serialized fields that ask for a GameObject, a component or
            /// [Serializable] game data, on new objects under owner, and so on down through them: what the engine
            /// does for its own types when a component is added.
            /// </summary>
            public static object Fill(object target, Transform owner)
            {
                // Returns target, so a caller can store and fill in one step. The walk ends at
                // object or at the first engine type.
                for (var type = target.GetType(); type != typeof(object) && type.Assembly != Engine; type = type.BaseType)
                foreach (var f in type.GetFields(Fields))
                {
                    // Only public or [SerializeField] fields that are still null are filled; any
                    // value set before Fill stays.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null) continue;
                    var t = f.FieldType;
                    if (t == typeof(GameObject))
                        f.SetValue(target, UI<RectTransform>(f.Name, owner).gameObject);
                    else if (t.IsSubclassOf(typeof(Component)) && !t.IsAbstract)
                    {
                        var part = (Component)typeof(GameObject).GetMethod("AddComponent")!.MakeGenericMethod(t)
                            .Invoke(UI<RectTransform>(f.Name, owner).gameObject, null);
                        f.SetValue(target, Fill(part, part.transform));
                    }
                    else if (t.IsDefined(typeof(SerializableAttribute)) && t.Assembly == typeof(RocketPlayer).Assembly && !t.IsGenericType)
                        f.SetValue(target, Fill(Activator.CreateInstance(t, true), owner));
                }

                return target;
            }

            /// <summary>
            /// Fills a component's list of serialized data: an item per value, the value in its first field, its other
            /// parts blank.
            /// </summary>
            public static void Data(Component owner, string field, params object[] values)
            {
                var info = FieldOf(owner, field);
                // The field's type must be a concrete generic list with a parameterless
                // constructor. Its element type is its first generic argument.
                var list = (IList)Activator.CreateInstance(info.FieldType)!;
                var type = info.FieldType.GetGenericArguments()[0];
                foreach (var value in values)
                {
                    var item = Activator.CreateInstance(type, true)!;
                    // The value goes into the first public instance field that GetFields returns.
                    // An item type with no public field throws IndexOutOfRangeException.
                    type.GetFields(BindingFlags.Instance | BindingFlags.Public)[0].SetValue(item, value);
                    // Each item is filled with owner's transform, so its blank parts become
                    // children of owner.
                    list.Add(Fill(item, owner.transform));
                }

                info.SetValue(owner, list);
            }

            /// <summary>
            /// Reads a named field through FieldOf. A value of another type throws
            /// InvalidCastException.
            /// </summary>
            public static T Get<T>(object target, string field) => (T)FieldOf(target, field).GetValue(target);

            public static System.Collections.Generic.List<EPilotPlayerStateType> Types(params EPilotPlayerStateType[] types) => types.ToList();
        }
    }
}
