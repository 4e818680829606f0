/*
 * Keeps one process-wide settings object that is read from a YAML file in the info folder and
 * written back after changes. Instance creates it lazily and loads at once, so the file path is
 * set before any Save runs. Server flags arrive through UpdateFlags and are kept with lowercase
 * keys in StellarConfigData.Flags. ApplyFlagsToModel copies the values derived from them into both
 * Model and GlobalModel, and Save persists the data and republishes the whole object under
 * "StellarConfigData".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using static org.ElvoMex.Core.Settings;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using YamlDotNet.Serialization;

namespace SolreTec.Common.SystemSrc
{
    public class StellarConfig
    {
        private const string ConfigFileName = "config.settings";
        
        private static StellarConfig _instance;

        public StellarConfigData StellarConfigData { get; private set; }
        private string _configPath;
        
        public static StellarConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StellarConfig();
                    // Init runs Load, so a missing or unreadable file leaves StellarConfigData
                    // null until CreateData is called.
                    _instance.Init();
                }
                return _instance;
            }
        }

        private void Init()
        {
            Load();
        }


        /// <summary>
        /// Replaces the whole data object and persists it; this is how data first comes into being
        /// when Load found no file.
        /// </summary>
        public void CreateData(StellarConfigData stellarConfigData)
        {
            StellarConfigData = stellarConfigData;
            Save();
        }


        public void Save()
        {
            // A null data object is not written, yet the steps below still publish it to
            // GlobalModel.
            if (StellarConfigData != null)
            {
                Log.Info($"creating config file {_configPath}");
                var yaml = new Serializer();
                try
                {
                    // StreamWriter overwrites the file; a write error is only logged, so
                    // GlobalModel is still updated.
                    using var file = new System.IO.StreamWriter(_configPath);
                    yaml.Serialize(file, StellarConfigData);
                }
                catch (Exception e)
                {
                    Log.Error($"Fail to save config: {e.Message}\n{e.StackTrace}");
                }
            }

            GlobalModel.SilentSet("StellarConfigData", StellarConfigData);
            GlobalModel.Refresh("StellarConfigData");
        }

        public void Load()
        {
            // The path is built only once; later calls reuse it.
            if (string.IsNullOrEmpty(_configPath))
            {
                _configPath = System.IO.Path.Combine(Cfg.PathInfoFolder, ConfigFileName);
            }
            if (System.IO.File.Exists(_configPath))
            {
                Log.Info($"Load config from {_configPath}");
                var yaml = new Deserializer();
                try
                {
                    using var file = System.IO.File.OpenText(_configPath);
                    // On a parse error the previous StellarConfigData is kept and flags are not
                    // reapplied.
                    StellarConfigData = yaml.Deserialize<StellarConfigData>(file);
                    ApplyFlagsToModel();
                }
                catch (Exception e)
                {
                    Log.Error($"Fail to load config: {e.Message}\n{e.StackTrace}");
                }
            }
            else
            {
               Log.Info($"config file is not exist {_configPath}");       
            }
        }

        public void UpdateFlags(List<PClientFlag> flags)
        {
            foreach (var flag in flags)
            {
                // Keys are lowercased on the caller's own objects so they match GetFlagValue,
                // which lowercases its lookup key too.
                flag.Key = flag.Key.ToLower();
            }
            // Skips the save when the stored flags have exactly the same keys and values, e.g.
            // stored {maintenance: x} and incoming [MAINTENANCE: x]; the model is still refreshed.
            if (StellarConfigData.Flags != null && flags.All(f => StellarConfigData.Flags.ContainsKey(f.Key) && StellarConfigData.Flags[f.Key] == f.Value) && StellarConfigData.Flags.Keys.All(k => flags.Any(f => k == f.Key)))
            {
                ApplyFlagsToModel();
                return;
            }
            // ToDictionary throws on two entries with the same lowercased key; an empty list
            // stores an empty dictionary.
            StellarConfigData.Flags = flags.Count > 0 ? flags.ToDictionary(f => f.Key, f => f.Value) : new Dictionary<string, string>();
            ApplyFlagsToModel();
            Save();
        }

        public void ApplyFlagsToModel()
        {
            // Bool flags are true only for the exact value "on". For maintenance and block_device
            // the presence of the key sets the bool and its value becomes the message, so
            // maintenance="back soon" yields Maintenance true and MaintenanceMessage "back soon",
            // and a missing key yields false and null.
            SetBoolFlagToModel("DisclaimerOn", GetFlagValue("disclaimer_age") == "on");
            SetBoolFlagToModel("HomePlayQrBlock", GetFlagValue("home_play_qr_block") == "on");
            SetStringFlagToModel("LicenseKey", GetFlagValue("license_key"));
            SetBoolFlagToModel("Maintenance", GetFlagValue("maintenance") != null);
            SetStringFlagToModel("MaintenanceMessage", GetFlagValue("maintenance"));
            SetBoolFlagToModel("BlockDevice", GetFlagValue("block_device") != null);
            SetStringFlagToModel("BlockDeviceMessage", GetFlagValue("block_device"));
        }

        /// <summary>
        /// Clears all flags, so every bool in the model turns false and every message null, then
        /// persists.
        /// </summary>
        public void ResetFlags()
        {
            StellarConfigData.Flags = new Dictionary<string, string>();
            ApplyFlagsToModel();
            Save();
        }

        private void SetBoolFlagToModel(string flagKey, bool value)
        {
            Model.Set(flagKey, value);
            GlobalModel.Set(flagKey, value);
        }
        
        private void SetStringFlagToModel(string flagKey, string value)
        {
            Model.Set(flagKey, value);
            GlobalModel.Set(flagKey, value);
        }

        /// <summary>
        /// Returns null for an absent key. The lookup ignores case because the key is lowercased
        /// and stored keys are lowercase after UpdateFlags. StellarConfigData and its Flags must
        /// not be null.
        /// </summary>
        public string GetFlagValue(string key)
        {
            if (!StellarConfigData.Flags.ContainsKey(key.ToLower()))
            {
                return null;
            }

            return StellarConfigData.Flags[key.ToLower()];
        }
    }

    /// <summary>
    /// The public properties carry the values the YAML serializer writes and reads; the
    /// SerializeField backing fields serve Unity's serializer.
    /// </summary>
    [Serializable]
    public class StellarConfigData
    {
        [SerializeField] private bool _disableLogoFlag;
        public bool DisableLogoFlag
        {
            get => _disableLogoFlag;
            set => _disableLogoFlag = value;
        }
        public Dictionary<string, string> Flags
        {
            get => _flags;
            set => _flags = value;
        }
        
        /// <summary>
        /// Starts empty so a freshly built data object has a usable dictionary.
        /// </summary>
        [SerializeField]
        private Dictionary<string, string> _flags = new Dictionary<string, string>();
    }
    
}
