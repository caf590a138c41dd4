using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace RalveZa.Plugin.Monitor.Repository
{
    /// <summary>
    /// The settings the monitor reports in its settings event: app config, app (UI) settings and module settings.
    /// </summary>
    public interface ISettingsRepository
    {
        void InitSettings(IReadOnlyCollection<SettingsItem> settingsList);
        void UpdateSetting(SettingsName settingsName, object value, SettingSource source);
        void UpdateUIAppSetting(string name, object value);
        RalveZa.Plugin.Monitor.TelemetryEvent.Settings GetSettings();
    }
}
