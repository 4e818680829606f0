using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Tools;

namespace org.ElvoMex.Core.Model
{
    /// <summary>
    /// Named values. Changing one raises "On{key}Changed" on EventManager with the new value.
    /// </summary>
    public class DynamicModel
    {
        private readonly Dictionary<string, object> _fields;

        public EventManager EventManager { get; } = new();

        public DynamicModel(Dictionary<string, object> fields)
        {
            _fields = new Dictionary<string, object>(fields);
        }

        public T Get<T>(string key, T defaultValue = default) =>
            _fields.TryGetValue(key, out var value) ? EventManager.As(value, defaultValue) : defaultValue;

        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);

        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);

        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);

        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);

        public List<T> GetList<T>(string key, List<T> defaultValue = null) =>
            Get<object>(key) is IEnumerable<T> items ? items as List<T> ?? items.ToList() : defaultValue;

        public int[] GetArrayOfInt(string key, int[] defaultValue = null) =>
            Get<object>(key) is IEnumerable<int> items ? items as int[] ?? items.ToArray() : defaultValue;

        public bool ContainsKey(string key) => _fields.ContainsKey(key);

        /// <summary>
        /// Raises the change event only when the value differs (Equals) from the stored one.
        /// </summary>
        public void Set(string key, object value)
        {
            if (_fields.TryGetValue(key, out var old) && Equals(old, value)) return;
            _fields[key] = value;
            Refresh(key);
        }

        public void SilentSet(string key, object value) => _fields[key] = value;

        /// <summary>
        /// Raises the change event with the current value, changed or not.
        /// </summary>
        public void Refresh(string key) => EventManager.Invoke(Constants.OnChanged(key), Get<object>(key));
    }
}
