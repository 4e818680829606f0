using System;
using System.Collections.Generic;
using System.Globalization;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// Named events. A handler gets the leading arguments of an event, as many as it takes, each
    /// converted to its parameter type; missing ones arrive as defaults.
    /// </summary>
    public class EventManager
    {
        private readonly Dictionary<string, List<(Delegate Key, Action<object[]> Call)>> _handlers = new();

        public void Bind(string eventName, Action method) => Add(eventName, method, _ => method());

        public void Bind<T>(string eventName, DEventMethod<T> method) =>
            Add(eventName, method, a => method(Arg<T>(a, 0)));

        public void Bind<T1, T2>(string eventName, Action<T1, T2> method) =>
            Add(eventName, method, a => method(Arg<T1>(a, 0), Arg<T2>(a, 1)));

        public void Bind<T1, T2, T3>(string eventName, Action<T1, T2, T3> method) =>
            Add(eventName, method, a => method(Arg<T1>(a, 0), Arg<T2>(a, 1), Arg<T3>(a, 2)));

        public void Bind<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> method) =>
            Add(eventName, method, a => method(Arg<T1>(a, 0), Arg<T2>(a, 1), Arg<T3>(a, 2), Arg<T4>(a, 3)));

        public void UnBind(string eventName, Action method) => Remove(eventName, method);

        public void UnBind<T>(string eventName, DEventMethod<T> method) => Remove(eventName, method);

        public void UnBind<T1, T2>(string eventName, Action<T1, T2> method) => Remove(eventName, method);

        public void UnBind<T1, T2, T3>(string eventName, Action<T1, T2, T3> method) => Remove(eventName, method);

        public void UnBind<T1, T2, T3, T4>(string eventName, Action<T1, T2, T3, T4> method) => Remove(eventName, method);

        /// <summary>
        /// Calls a copy of the handler list, so handlers may bind and unbind while it runs.
        /// </summary>
        public void Invoke(string eventName, params object[] args)
        {
            if (!_handlers.TryGetValue(eventName, out var list)) return;
            foreach (var handler in list.ToArray())
            {
                handler.Call(args ?? new object[1]);
            }
        }

        private void Add(string eventName, Delegate key, Action<object[]> call)
        {
            if (!_handlers.TryGetValue(eventName, out var list))
            {
                _handlers[eventName] = list = new();
            }
            list.Add((key, call));
        }

        internal void Remove(string eventName, Delegate key)
        {
            if (_handlers.TryGetValue(eventName, out var list))
            {
                var index = list.FindIndex(h => h.Key.Equals(key));
                if (index >= 0) list.RemoveAt(index);
            }
        }

        private static T Arg<T>(object[] args, int index) => As(index < args.Length ? args[index] : null, default(T));

        /// <summary>
        /// The value as T: numbers convert between their types (an int read as a long), integers
        /// to enums; null or a value that is not convertible gives the default.
        /// </summary>
        internal static T As<T>(object value, T defaultValue)
        {
            if (value is T result) return result;
            if (value is not IConvertible) return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }
    }
}
