// Stands in for the engine's player loop. EngineLoop is the host's handle on it (not an engine API): one call runs
// one frame; the rest of the file is the engine's own bookkeeping of objects, lifecycle messages and copies.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Objects = new();
        internal static readonly List<Component> Components = new();
        internal static readonly List<Object> Pending = new();
        static readonly ConcurrentQueue<Action> Posted = new();
        static readonly List<(double due, long seq, Action run)> Timers = new();
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new();
        static readonly Type[] Bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };
        static long timerSeq;
        static int frameThread;

        /// <summary>Raised once per frame on the frame thread.</summary>
        public static event Action Updated;

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested { get; internal set; }

        internal static bool OnFrameThread => frameThread == 0 || frameThread == Environment.CurrentManagedThreadId;

        /// <summary>
        /// One frame: Time advances; pending Start; Update; coroutines; posted work and Updated; timers due by engine
        /// time; LateUpdate; the pending scene load; end-of-frame destroys; this frame's key presses are cleared.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            frameThread = Environment.CurrentManagedThreadId;
            Time.deltaTime = deltaTime;
            Time.Now += deltaTime;
            Input.Frame(true);
            var behaviours = Components.OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours)
                if (Live(b) && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }

            foreach (var b in behaviours)
                if (Live(b) && b.started) Send(b, "Update");
            Coroutine.StepAll();
            for (int n = Posted.Count; n > 0 && Posted.TryDequeue(out var action); n--) Safe(action);
            foreach (var handler in Updated?.GetInvocationList() ?? Array.Empty<Delegate>()) Safe((Action)handler);
            List<(double due, long seq, Action run)> due;
            lock (Timers)
            {
                due = Timers.Where(t => t.due <= Time.Now).OrderBy(t => t.due).ThenBy(t => t.seq).ToList();
                Timers.RemoveAll(t => t.due <= Time.Now);
            }

            foreach (var t in due) Safe(t.run);
            foreach (var b in behaviours)
                if (Live(b) && b.started) Send(b, "LateUpdate");
            SceneManager.LoadPending();
            while (Pending.Count > 0)
            {
                var list = Pending.ToArray();
                Pending.Clear();
                foreach (var o in list) DestroyNow(o);
            }

            Compact();
            Input.Frame(false);
        }

        /// <summary>Thread-safe; the action runs in the next frame on the frame thread.</summary>
        public static void Post(Action action) => Posted.Enqueue(action);

        /// <summary>
        /// A pointer click, as the event system sends it, on the active objects whose path ends with the given names
        /// ("Apply", "Seat2/DebugBtns/FirstButton"): pointer down and up to their event triggers, then the click
        /// handlers. False when no object takes it.
        /// </summary>
        public static bool Click(string path)
        {
            var targets = Components.OfType<Behaviour>().Where(c => Live(c) && ("/" + Path(c)).EndsWith("/" + path)).ToList();
            var data = new UnityEngine.EventSystems.PointerEventData();
            foreach (var type in new[] { UnityEngine.EventSystems.EventTriggerType.PointerDown, UnityEngine.EventSystems.EventTriggerType.PointerUp })
                foreach (var entry in targets.OfType<UnityEngine.EventSystems.EventTrigger>().SelectMany(t => t.triggers).Where(e => e.eventID == type))
                    entry.callback.Invoke(data);
            targets.OfType<UnityEngine.EventSystems.IPointerClickHandler>().ToList().ForEach(h => h.OnPointerClick(data));
            return targets.Any(t => t is UnityEngine.EventSystems.EventTrigger or UnityEngine.EventSystems.IPointerClickHandler);
        }

        /// <summary>Sends OnApplicationQuit to every live component, then destroys everything.</summary>
        public static void Shutdown()
        {
            foreach (var b in Components.OfType<MonoBehaviour>().ToArray())
                if (b) Send(b, "OnApplicationQuit");
            DestroyAll();
        }

        /// <summary>
        /// For tests: destroys every object, DontDestroyOnLoad ones too; clears posted work, Updated handlers, timers,
        /// coroutines, the pending and active scene, Time, Input and QuitRequested; PlayerPrefs reload from the file.
        /// Registered scene builders stay.
        /// </summary>
        public static void Reset()
        {
            DestroyAll();
            Pending.Clear();
            Coroutine.Running.Clear();
            Posted.Clear();
            lock (Timers) Timers.Clear();
            Updated = null;
            SceneManager.Clear();
            Time.Now = Time.deltaTime = 0;
            Input.Clear();
            QuitRequested = false;
            PlayerPrefs.Reload();
            frameThread = 0;
        }

        internal static void At(double due, Action run)
        {
            lock (Timers) Timers.Add((due, timerSeq++, run));
        }

        internal static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.Fail(e); }
        }

        static bool Live(Behaviour b) => b && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
        static bool Enabled(Component c) => c is not Behaviour b || b.enabled;

        internal static IEnumerable<GameObject> Roots() => Objects.Where(g => g && g.transform.parentT is null).ToArray();

        static void DestroyAll()
        {
            foreach (var g in Roots()) DestroyNow(g);
            Compact();
        }

        static void Compact()
        {
            Objects.RemoveAll(g => g.destroyed);
            Components.RemoveAll(c => c.destroyed);
        }

        /// <summary>Sends a lifecycle message: the most derived parameterless method of that name, any access.</summary>
        internal static void Send(Component c, string message)
        {
            var type = c.GetType();
            if (!Methods.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                Methods[(type, message)] = m;
            }

            if (m != null) Safe(() => m.Invoke(c, null));
        }

        static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }

            if (Enabled(c) && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
        }

        /// <summary>Makes a change, then wakes or disables whatever it turned on or off below the object.</summary>
        internal static void Change(GameObject go, Action change)
        {
            var tree = go.transform.Tree().Select(t => t.gameObject).ToArray();
            var before = tree.Select(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < tree.Length; i++)
            {
                var g = tree[i];
                if (before[i] == g.activeInHierarchy) continue;
                foreach (var c in g.components.ToArray())
                    if (!before[i]) { if (g.activeInHierarchy) Wake(c); }
                    else if (c.awoken && Enabled(c)) Send(c, "OnDisable");
                if (before[i])
                    foreach (var k in Coroutine.Running)
                        if (ReferenceEquals(k.owner?.gameObject, g)) k.done = true;
            }
        }

        /// <summary>
        /// Adds a component: required components first, then the new one with blank placeholders in its unset
        /// engine-object fields, then Awake and OnEnable if the object is active.
        /// </summary>
        internal static Component Add(GameObject go, Type type)
        {
            if (type == typeof(RectTransform)) return go.MakeRect();
            if (type == typeof(Transform)) return go.transform;
            foreach (var r in type.GetCustomAttributes<RequireComponent>(true))
                if (!r.type.IsAbstract && go.Get(r.type) == null) Add(go, r.type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = go;
            go.components.Add(c);
            Components.Add(c);
            for (var t = type; t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null && Blank(f.FieldType, go, f.Name) is { } v)
                    f.SetValue(c, v);
            if (go.activeInHierarchy) Wake(c);
            return c;
        }

        /// <summary>
        /// Missing art is blank: a new object of an engine type, a component on a new child object; curves and
        /// gradients as the engine's serializer leaves them. Null for anything else.
        /// </summary>
        static object Blank(Type type, GameObject owner, string name)
        {
            if (type == typeof(Gradient) || type == typeof(AnimationCurve)) return Activator.CreateInstance(type);
            if (!type.IsSubclassOf(typeof(Object)) || type.Assembly != typeof(Object).Assembly || Bases.Contains(type)) return null;
            type = type == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : type == typeof(Graphic) ? typeof(Image) : type;
            if (type.IsAbstract) return null;
            if (type != typeof(GameObject) && !type.IsSubclassOf(typeof(Component))) return Activator.CreateInstance(type, true);
            var child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            return type == typeof(GameObject) ? child : Add(child, type);
        }

        /// <summary>
        /// Copies an object; for a GameObject or component, the whole GameObject with its children and components.
        /// Serialized fields are copied (for engine types all but [NonSerialized] ones), [Serializable] data deeply;
        /// references into the copied hierarchy, in fields, arrays and lists, point at the copies, others stay.
        /// Awake and OnEnable run for active copies.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 p, Quaternion r)? pose)
        {
            var map = new Dictionary<Object, Object>();
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go is null)
            {
                map[original] = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, map[original], map);
                return map[original];
            }

            var tree = go.transform.Tree().Select(t => t.gameObject).ToArray();
            foreach (var g in tree)
            {
                map[g] = (Object)RuntimeHelpers.GetUninitializedObject(typeof(GameObject));
                foreach (var c in g.components) map[c] = (Object)Activator.CreateInstance(c.GetType(), true);
            }

            foreach (var (from, to) in map) CopyFields(from, to, map);
            var root = (GameObject)map[go];
            root.name = go.name + "(Clone)";
            var rt = root.transform;
            rt.parentT = null;
            if (worldPositionStays)
            {
                rt.localPosition = go.transform.position;
                rt.localRotation = go.transform.rotation;
                rt.localScale = go.transform.lossyScale;
            }

            if (worldPositionStays) rt.SetParent(parent, true);
            else rt.Attach(parent);
            if (pose is var (p, r)) rt.SetPositionAndRotation(p, r);
            var copies = tree.Select(g => (GameObject)map[g]).ToArray();
            Objects.AddRange(copies);
            Components.AddRange(copies.SelectMany(g => g.components));
            foreach (var g in copies)
            foreach (var c in g.components.ToArray())
                if (g.activeInHierarchy) Wake(c);
            return map[original];
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (t.Assembly == typeof(Object).Assembly ? !f.IsDefined(typeof(NonSerializedAttribute)) : Serialized(f))
                    f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Array { Rank: 1 } a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) array.SetValue(Remap(a.GetValue(i), map), i);
                    return array;
                case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var e in l) list.Add(Remap(e, map));
                    return list;
                case IDictionary d:
                    return Activator.CreateInstance(d.GetType(), d);
                case not null when value.GetType() is var t && t.IsDefined(typeof(SerializableAttribute), false) &&
                                   t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Object).Assembly:
                    var data = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                        ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                    CopyFields(value, data, map);
                    return data;
                default:
                    return value;
            }
        }

        /// <summary>The engine's serialization rule for script fields: public or [SerializeField], and storable.</summary>
        internal static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly &&
            !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.FieldType.IsInterface &&
            (!f.FieldType.IsGenericType || f.FieldType.GetGenericTypeDefinition() == typeof(List<>));

        /// <summary>OnDisable and OnDestroy, children included; the objects then equal null.</summary>
        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            switch (o)
            {
                case GameObject go:
                    var tree = go.transform.Tree().Select(t => t.gameObject).ToArray();
                    foreach (var g in tree.Where(g => g.activeInHierarchy).ToArray())
                    foreach (var c in g.components.ToArray())
                        if (c.awoken && Enabled(c)) Send(c, "OnDisable");
                    foreach (var c in tree.SelectMany(g => g.components).ToArray())
                        if (c.awoken) Send(c, "OnDestroy");
                    go.transform.parentT?.children.Remove(go.transform);
                    foreach (var g in tree)
                    {
                        g.destroyed = true;
                        foreach (var c in g.components) c.destroyed = true;
                    }

                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c.awoken && Enabled(c) && c.gameObject.activeInHierarchy) Send(c, "OnDisable");
                    if (c.awoken) Send(c, "OnDestroy");
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        /// <summary>Names from the root down to the component's object, joined by '/'.</summary>
        internal static string Path(Component c)
        {
            var names = new List<string>();
            for (var t = c.transform; t is not null; t = t.parentT) names.Insert(0, t.gameObject.name);
            return string.Join("/", names);
        }
    }
}
