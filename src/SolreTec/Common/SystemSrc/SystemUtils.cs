/*
 * Maps the running Unity platform to ESystemType and to the tag used in update URLs.
 * SystemMessageTimer counts down and writes the formatted remaining time into the global
 * "SystemMessage" value until the time runs out.
 */
using System;
using SolreTec.Common.Internal.Client;
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Common.SystemSrc
{
    public static class SystemUtils
    {
        /// <summary>
        /// Gives the platform segment of the update server path. Undefined and any unlisted type
        /// fall back to "win", so Android and WebGL from GetSystemType also end up as "win".
        /// </summary>
        public static string GetUpdaterTag()
        {
            switch (GetSystemType())
            {
                case ESystemType.Undefined:
                    return "win";
                case ESystemType.Win:
                    return "win";
                case ESystemType.Lin:
                    return "lin";
                case ESystemType.Mac:
                    return "osx";
                case ESystemType.N200:
                    return "n200";
                default:
                    return "win";
            }
        }
        
        public static ESystemType GetSystemType()
        {
            // Editor and player builds map to the same type; all embedded Linux and server
            // variants count as Lin, and any other platform becomes Win.
            return Application.platform switch
            {
                RuntimePlatform.WindowsPlayer => ESystemType.Win,
                RuntimePlatform.WindowsEditor => ESystemType.Win,
                RuntimePlatform.OSXPlayer => ESystemType.Mac,
                RuntimePlatform.OSXEditor => ESystemType.Mac,
                RuntimePlatform.LinuxPlayer => ESystemType.Lin,
                RuntimePlatform.LinuxEditor => ESystemType.Lin,
                RuntimePlatform.EmbeddedLinuxArm64 => ESystemType.Lin,
                RuntimePlatform.EmbeddedLinuxArm32 => ESystemType.Lin,
                RuntimePlatform.EmbeddedLinuxX64 => ESystemType.Lin,
                RuntimePlatform.EmbeddedLinuxX86 => ESystemType.Lin,
                RuntimePlatform.LinuxServer => ESystemType.Lin,
                RuntimePlatform.Android => ESystemType.Android,
                RuntimePlatform.WebGLPlayer => ESystemType.WebGL,
                _ => ESystemType.Win
            };
        }

        public static string GetProcessorName()
        {
            return SystemInfo.processorType;
        }

        public static ESystemType GetSystemTypeFromRegion()
        {
            // Always returns Win, whatever the region.
            return ESystemType.Win;
        }

        public static bool IsN200()
        {
            // True when Unity reports a processor name containing "N200"; the match is
            // case-sensitive.
            return SystemInfo.processorType.Contains("N200");
        }
    }
    
    public class SystemMessageTimer
    {
        private int _time;
        private string _msgFormat;
        private Action _end;
        private int _mspace = 48;

        /// <summary>
        /// message is a translation key whose format receives the remaining seconds; timeMls is the
        /// countdown length in milliseconds.
        /// </summary>
        public SystemMessageTimer(string message, int timeMls, Action end)
        {
            _msgFormat = message;
            _time = timeMls;
            _end = end;
        }
        
        /// <summary>
        /// Called with elapsed milliseconds; e.g. _time 2500 and a tick of 1000 leave 1500, shown
        /// as "1.5" seconds in the message.
        /// </summary>
        public void RefreshTimer(int timeMls)
        {
            // Once the time has run out, further ticks do nothing.
            if (_time <= 0)
            {
                return;
            }
            
            _time -= timeMls;
            Settings.GlobalModel.Set("SystemMessage", org.ElvoMex.Core.Translation.Text.Get(_msgFormat, GameUtils.FormatMonospace(string.Format("{0:F1}", _time / 1000f), _mspace)));
            if (_time <= 0f)
            {
                // end runs once, and clearing it keeps any later call from running it again.
                _end?.Invoke();
                _end = null;
            }
        }
    }
}
