using org.ElvoMex.Core;
using SmartFormat;
using SolreTec.Common.Internal.Client;

namespace SolreTec
{
    public static class GameUtils
    {
        /// <summary>
        /// Formats an amount with the server's "ValueFormat" (SmartFormat, e.g. "{0:point:}" for
        /// hundredths), plain digits when there is none.
        /// </summary>
        public static string FormatValue(this long value)
        {
            var format = Settings.Model.GetString("ValueFormat");
            return Smart.Format(string.IsNullOrEmpty(format) ? "{0}" : format, value);
        }

        public static string GetFormattedValueString(long value, string currency = null) =>
            string.IsNullOrEmpty(currency) ? value.FormatValue() : $"{value.FormatValue()} {currency}";

        /// <summary>
        /// Rich text drawing every character in the same width, so counting digits do not jitter.
        /// </summary>
        public static string FormatMonospace(string text, int mspace) => $"<mspace={mspace}>{text}</mspace>";

        public static void UpdateDeviceInfo(string rtp) => Settings.GlobalModel.Set("RTP", rtp);

        /// <summary>
        /// Texts follow the new language at once; "LanguageChanged" asks the game to reload its
        /// scene at the next stop (see CommonUtils.GetReloadStateName).
        /// </summary>
        public static void UpdateLang(string lang)
        {
            var current = Settings.GlobalModel.GetString("Language");
            if (string.IsNullOrEmpty(lang) || lang == current) return;
            Log.Info($"Language {current} -> {lang}");
            Settings.GlobalModel.Set("Language", lang);
            Settings.GlobalModel.Set("LanguageChanged", !string.IsNullOrEmpty(current));
        }

        public static void SetTokenDeviceKey() => Settings.GlobalModel.Set("DeviceKey", GameClient.Instance.TokenHex);
    }
}
