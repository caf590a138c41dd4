using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.Monitor
{
    public interface IMonitor : IContract
    {
        bool PushErrorData(string pluginKey, Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents.ErrorData errorData);
        System.Collections.Generic.IEnumerable<Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents.ErrorData> GetErrorData(string pluginKey);
        System.Collections.Generic.IEnumerable<string> GetErrorDataKeys();
        bool RemoveErrorData(string pluginKey);
        System.Collections.Generic.IEnumerable<Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents.ErrorData> GetErrorDataAndFlushAll(string pluginKey, int mostRecent);
        bool PushAppOpenData(AppOpenData appOpenData);
        bool PushSettingData(SettingData settingData, string parentName);
        bool RemoveSettingData(string name);
        bool PushUiEventData(UiEventData uiEventData);
        bool PushNotificationEventData(NotificationData notificationData);
        void UpdateSetting(SettingsName settingsName, object value, string clientName);
    }

    public class AppOpenData
    {
        public DateTime OpenTime { get; set; }
    }

    public class NotificationData
    {
        public string Name { get; set; }
        public int Number { get; set; }
        public bool Enabled { get; set; }
        public bool Displayed { get; set; }
        public string ClickOn { get; set; }
        public string Event { get; set; }
        public string OpenTo { get; set; }
        public DateTime DisplayedTime { get; set; }
        public DateTime EventTime { get; set; }
    }

    /// <summary>
    /// The notifications the monitor plugin sends to the other plugins.
    /// </summary>
    public static class MonitorEvent
    {
        public static readonly Guid Heartbeat = new Guid("ADCAA006-180E-4828-9429-62E71086C731");
    }

    public partial class SettingData
    {
    }

    public partial class UiEventData
    {
    }
}
