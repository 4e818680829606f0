using System;
using System.Collections.Generic;
using System.IO;
using SmartFormat;
using YamlDotNet.Serialization;

namespace org.ElvoMex.Core.Translation
{
    /// <summary>
    /// Text tables: Texts/{table}.yaml beside the program, each a map from key to text.
    /// </summary>
    public static class Text
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Tables = new();

        public static void Init(string[] tables)
        {
            foreach (var table in tables)
            {
                Tables[table] = new Deserializer().Deserialize<Dictionary<string, string>>(
                    File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Texts", table + ".yaml")));
            }
        }

        /// <summary>
        /// The text of the GlobalModel "Language" table, else of "en", else of "common", formatted
        /// by SmartFormat with args; the key itself when no table has it.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            foreach (var table in new[] { Settings.GlobalModel.GetString("Language", "en"), "en", "common" })
            {
                if (Tables.TryGetValue(table, out var texts) && texts.TryGetValue(key, out var text))
                {
                    return Smart.Format(text, args);
                }
            }
            return key;
        }
    }
}
