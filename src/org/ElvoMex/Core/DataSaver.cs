/*
 * Saves and loads objects as indented JSON files through System.Text.Json, public fields included.
 * Load reads the file directly and throws when it is missing, so callers check IsExists first.
 */
using System.IO;
using System.Text.Json;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// Keeps objects in JSON files (public fields and properties).
    /// </summary>
    public static class DataSaver
    {
        /// <summary>
        /// IncludeFields lets public fields round-trip, which the default options skip.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new() { IncludeFields = true, WriteIndented = true };

        public static string CombineEndPoint(string folder, string fileName) => System.IO.Path.Combine(folder, fileName);

        public static bool IsExists(string path) => File.Exists(path);

        public static T Load<T>(string path) => JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options);

        /// <summary>
        /// Creates the file's folder when missing.
        /// </summary>
        public static void Save<T>(T data, string path)
        {
            // GetFullPath comes first because a bare file name has an empty directory name, and
            // creating an empty path throws.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(data, Options));
        }

        public static void Remove(string path) => File.Delete(path);
    }
}
