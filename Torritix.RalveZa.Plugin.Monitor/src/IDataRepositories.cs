using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;

namespace RalveZa.Plugin.Monitor
{
    /// <summary>
    /// The monitor's stores of telemetry data waiting to be sent (JSON files under the application data folder).
    /// </summary>
    public interface IErrorDataRepository
    {
        bool PushErrorData(string pluginKey, ErrorData errorData);
        IEnumerable<ErrorData> GetErrorData(string pluginKey = null, int mostRecent = 0);
        IEnumerable<string> GetErrorDataKeys();
        bool RemoveErrorData(string pluginKey = null);
        IEnumerable<ErrorData> GetErrorDataAndFlushAll(string pluginKey = null, int mostRecent = 0);
    }

    public interface IAppOpenDataRepository
    {
        bool PushAppOpenData(AppOpenData data);
        IEnumerable<AppOpenData> GetAppOpenData(int mostRecent = 0);
        bool RemoveAppOpenData();
        IEnumerable<AppOpenData> GetAppOpenDataAndFlushAll(int mostRecent = 0);
    }

    public interface IUiEventDataRepository
    {
        bool PushUiEventData(UiEventData uiEventData);
        IEnumerable<UiEventData> GetUiEventData(int mostRecent = 0);
        bool RemoveUiEventData();
        IEnumerable<UiEventData> GetUiEventDataAndFlushAll(int mostRecent = 0);
    }

    public interface INotificationDataRepository
    {
        bool PushNotificationData(NotificationData notificationData);
        IEnumerable<NotificationData> GetNotificationData(int mostRecent = 0);
        bool RemoveNotificationData();
        IEnumerable<NotificationData> GetNotificationDataAndFlushAll(int mostRecent = 0);
    }

    public interface ISettingDataRepository
    {
        bool PushSettingData(SettingData settingData, string parent = "");
        IEnumerable<SettingData> GetSettingDatas();
        SettingData GetSettingData(string name);
        bool RemoveSettingData(string name = "");
    }
}
