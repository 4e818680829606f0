/*
 * Sets up text formatting and language. It registers two SmartFormat extensions, makes sure
 * GlobalModel holds a "Language" value, initializes Text with the en, ru and common tables, and
 * sets the thread cultures.
 */
using UnityEngine;
using SmartFormat;
using org.ElvoMex.Core;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.SmartFormat;
using org.ElvoMex.Core.Translation;
using System.Globalization;
using System.Threading;

namespace org.ElvoMex.Tools.TextLang
{
    public class InitTextModule
    {
        private string DefaultLang => PlayerPrefs.HasKey("Lang") ? PlayerPrefs.GetString("Lang") : "en";

        public void Init()
        {
            Smart.Default.AddExtensions(new PointFormater());
            Smart.Default.AddExtensions(new TemplateFormater());

            var currentLang = GlobalModel.GetString("Language", "");
            if (string.IsNullOrEmpty(currentLang))
            {
                // Falls back to the PlayerPrefs "Lang" entry, or to "en" when that entry is
                // absent.
                currentLang = DefaultLang;
                GlobalModel.Set("Language", DefaultLang);
            }

            var tables = new[] {"en", "ru", "common"};
            var defaultLang = "en";

            Text.Init(tables);
            // The cultures are fixed English values whatever currentLang holds; currentLang is
            // only stored and logged here.
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(defaultLang);

            // Установка языка интерфейса (например, "de-DE" для немецкого)
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Log.Debug("Set Language " + currentLang);
        }
    }
}
