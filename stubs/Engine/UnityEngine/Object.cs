// Stands in for the engine's object model: UnityEngine.Object with its destroyed-equals-null check, GameObject,
// components and their lifecycle, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // equality is by reference, as in the engine
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        string _name;

        /// <summary>A component shares its GameObject's name.</summary>
        public string name { get => Named._name; set => Named._name = value; }
        Object Named => this is Component { gameObject: not null } c ? c.gameObject : this;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)EngineLoop.Clone(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)EngineLoop.Clone(original, parent, false, (position, rotation));

        /// <summary>Takes effect at the end of the frame, children included.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) EngineLoop.Pending.Add(obj);
        }

        /// <summary>Keeps a root object (with its children) through scene loads; warns for any other object.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = (target as Component)?.gameObject ?? target as GameObject;
            if (!go) return;
            if (go.transform.parentT is null) go.keep = true;
            else Debug.Log("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
        }

        public static implicit operator bool(Object exists) => exists is not null && !exists.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an == bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        internal List<Component> components = new();
        [NonSerialized] internal bool keep;
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            EngineLoop.Objects.Add(this);
            EngineLoop.Components.Add(transform);
        }

        public Transform transform { get; internal set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);

        /// <summary>Sends OnEnable (after Awake, the first time) or OnDisable to what this turns on or off.</summary>
        public void SetActive(bool value)
        {
            if (value != active) EngineLoop.Change(this, () => active = value);
        }

        public T GetComponent<T>() => (T)(object)Get(typeof(T));
        public T AddComponent<T>() where T : Component => (T)EngineLoop.Add(this, typeof(T));
        internal Component Get(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>A UI component turns the object's Transform into a RectTransform, as the engine does.</summary>
        internal RectTransform MakeRect()
        {
            if (transform is RectTransform done) return done;
            var old = transform;
            var r = new RectTransform
            {
                gameObject = this, localPosition = old.localPosition, localRotation = old.localRotation,
                localScale = old.localScale, children = old.children, parentT = old.parentT
            };
            foreach (var c in r.children) c.parentT = r;
            if (old.parentT is { } p) p.children[p.children.IndexOf(old)] = r;
            components[0] = transform = r;
            old.destroyed = true;
            EngineLoop.Components.Add(r);
            return r;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal bool awoken, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>This object or the nearest active parent that has a T.</summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parentT)
                if (t.gameObject.activeInHierarchy && t.gameObject.Get(typeof(T)) is T found) return found;
            return default;
        }

        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.Tree()
            .Where(t => includeInactive || t.gameObject.activeInHierarchy)
            .SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    }

    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (awoken && gameObject.activeInHierarchy) EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; stops when the object is deactivated.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObject.activeInHierarchy) return new Coroutine(this, routine, default);
            Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            return null;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Coroutine.Running)
                if (ReferenceEquals(c.owner, this)) c.done = true;
        }

        /// <summary>Calls the named method (any access, no parameters) after the given engine time.</summary>
        public void Invoke(string methodName, float time) =>
            EngineLoop.At(Time.Now + time, () => { if (this) EngineLoop.Send(this, methodName); });
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// A running routine. Yields: null or anything else waits a frame, WaitForSeconds waits engine time, an IEnumerator
    /// runs nested at once, a Coroutine waits for its end, a web request operation waits until the request is done.
    /// </summary>
    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> Running = new();
        readonly Stack<IEnumerator> stack = new();
        internal readonly MonoBehaviour owner;
        readonly CancellationToken token;
        Func<bool> wait;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, CancellationToken token)
        {
            this.owner = owner;
            this.token = token;
            stack.Push(routine);
            Running.Add(this);
            Step();
        }

        void Step()
        {
            while (!(done |= token.IsCancellationRequested || owner is not null && !(owner && owner.gameObject.activeInHierarchy)))
            {
                if (wait != null && !wait()) return;
                wait = null;
                var top = stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        done = stack.Count == 0;
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.Fail(e);
                    done = true;
                    return;
                }

                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        var until = Time.Now + w.seconds;
                        wait = () => Time.Now >= until;
                        return;
                    case Coroutine c:
                        wait = () => c.done;
                        return;
                    case UnityWebRequestAsyncOperation op:
                        wait = () => op.request.isDone;
                        return;
                    // Unity also waits on its other yield instructions, such as WaitForEndOfFrame,
                    // or an AsyncOperation until it is done. In this stub every such value lands
                    // here and waits only a frame.
                    default:
                        return;
                }
            }
        }

        internal static void StepAll()
        {
            foreach (var c in Running.ToArray()) c.Step();
            Running.RemoveAll(c => c.done);
        }
    }
}
