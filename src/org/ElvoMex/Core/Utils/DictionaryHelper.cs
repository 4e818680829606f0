using System.Collections.Generic;

namespace org.ElvoMex.Core.Utils
{
    public static class DictionaryHelper
    {
        /// <summary>
        /// A new dictionary with the entries of both; first wins where both have a key.
        /// </summary>
        public static Dictionary<TKey, TValue> UnionDictionaries<TKey, TValue>(Dictionary<TKey, TValue> first, Dictionary<TKey, TValue> second)
        {
            var union = new Dictionary<TKey, TValue>(second);
            foreach (var item in first)
            {
                union[item.Key] = item.Value;
            }
            return union;
        }
    }
}
