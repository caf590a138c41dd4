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
    }

    public class NotificationData
    {
    }

    public partial class SettingData
    {
    }

    /// <summary>A user action on a page element, counted between its first and last time.</summary>
    public class UiEventData
    {
        public string ClickOn { get; set; }

        public UiEventAction Event { get; set; }

        public int Count { get; set; }

        public DateTime FirstTime { get; set; }

        public DateTime LastTime { get; set; }
    }

    /// <summary>The kinds of UI events the pages report.</summary>
    public enum UiEventAction
    {
        Click,
        Clicked,
        OnClick,
        SimpleClick,
        View,
        BLOCK,
    }
}
