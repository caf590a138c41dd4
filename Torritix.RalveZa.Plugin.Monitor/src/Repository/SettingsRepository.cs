using System;
using System.Collections.Generic;
using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Newtonsoft.Json;

namespace RalveZa.Plugin.Monitor.Repository
{
    /// <summary>
    /// Keeps the settings the monitor reports in its settings event, in a JSON file: the settings of the power,
    /// collaboration touchpad and presence detection contracts as module settings (named as the settings event
    /// names its modules), the UI app's settings as app settings and every other plugin setting as app config.
    /// </summary>
    internal class SettingsRepository : ISettingsRepository
    {
        private static readonly Dictionary<string, string> _ModuleNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ISystemPowerConfiguration", "Power" },
            { "ICollaborationTouchpad", "Collaboratoin" },
            { "IProximitySensor", "PresenceDetection" },
        };

        private readonly string _FilePath;
        private readonly object _Lock = new object();
        private TelemetryEvent.Settings _Settings = new TelemetryEvent.Settings();

        public SettingsRepository(string filePath)
        {
            _FilePath = filePath;
            try
            {
                if (File.Exists(_FilePath))
                {
                    _Settings = JsonConvert.DeserializeObject<TelemetryEvent.Settings>(File.ReadAllText(_FilePath)) ?? _Settings;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("SettingsRepository: settings file is corrupted. Generate a new one.", ex);
            }
        }

        public void InitSettings(IReadOnlyCollection<SettingsItem> settingsList)
        {
            lock (_Lock)
            {
                foreach (SettingsItem item in settingsList ?? new List<SettingsItem>())
                {
                    if (_ModuleNames.TryGetValue(item.Name.FirstPart, out string moduleName))
                    {
                        _Settings.GetOrCreateModuleSetting(moduleName).CreateOrUpdateSubSetting(new SettingsItem(item.Name.LastPart, item.Value, item.Metadata), SettingSource.System);
                    }
                    else
                    {
                        SetAppConfig(item.Name, item.Value?.Invariant, SettingSource.System);
                    }
                }

                Save();
            }
        }

        public void UpdateSetting(SettingsName settingsName, object value, SettingSource source)
        {
            lock (_Lock)
            {
                if (_ModuleNames.TryGetValue(settingsName.FirstPart, out string moduleName))
                {
                    _Settings.GetOrCreateModuleSetting(moduleName).UpdateSubSetting(settingsName.LastPart, value, source);
                }
                else
                {
                    SetAppConfig(settingsName, value, source);
                }

                Save();
            }
        }

        public void UpdateUIAppSetting(string name, object value)
        {
            lock (_Lock)
            {
                SettingData setting = _Settings.GetOrCreateAppSetting(name);
                setting.Value = value is DisplayableValue<object> displayable ? displayable.Invariant : value;
                setting.Source = SettingSource.UIApp;
                Save();
            }
        }

        public TelemetryEvent.Settings GetSettings()
        {
            lock (_Lock)
            {
                return JsonConvert.DeserializeObject<TelemetryEvent.Settings>(JsonConvert.SerializeObject(_Settings));
            }
        }

        private void SetAppConfig(string name, object value, SettingSource source)
        {
            SettingData setting = _Settings.AppConfig.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            if (setting == null)
            {
                setting = new SettingData { Name = name };
                _Settings.AppConfig.Add(setting);
            }

            setting.Value = value;
            setting.Source = source;
        }

        private void Save()
        {
            try
            {
                string directory = Path.GetDirectoryName(_FilePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(_FilePath, JsonConvert.SerializeObject(_Settings));
            }
            catch (Exception ex)
            {
                _Logger.Error("SettingsRepository: saving settings failed", ex);
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SettingsRepository));
    }
}
