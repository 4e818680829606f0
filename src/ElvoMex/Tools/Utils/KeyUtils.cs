/*
 * Keeps a per-device key in a file. The first GetOrGenerateDeviceKey call writes 16 random bytes
 * as hex, and later calls read and decode that file. The key therefore stays the same until
 * RemoveDeviceKey deletes it, and the next call then makes a new one.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using org.ElvoMex.Core;

namespace ElvoMex.Tools.Utils
{
    /// <summary>
    /// The device key: 16 random bytes made once and kept as hex in Cfg.PathInfoFolder.
    /// </summary>
    public static class KeyUtils
    {
        private static string KeyPath => Path.Combine(Cfg.PathInfoFolder, "device.key");

        public static byte[] StringToByteArray(string hex) => Convert.FromHexString(hex);

        public static byte[] GetOrGenerateDeviceKey()
        {
            if (!File.Exists(KeyPath))
            {
                File.WriteAllText(KeyPath, Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
            }
            return StringToByteArray(File.ReadAllText(KeyPath).Trim());
        }

        public static void RemoveDeviceKey() => File.Delete(KeyPath);
    }
}
