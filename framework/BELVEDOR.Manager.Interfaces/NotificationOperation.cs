using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// One step (new, update, remove) of a notification as the systray carries it out. Which content members
    /// are set depends on <see cref="NotificationSourceType"/>.
    /// </summary>
    public interface INotificationOperation
    {
        NotificationParameters NotificationParameters { get; }
        NotificationOperationType NotificationOperationType { get; }
        NotificationSourceType NotificationSourceType { get; }
        NotificationDuration? NotificationDuration { get; }
        DateTime CreateDateTime { get; }
        BodyParameters? BodyParameter { get; }
        IButtonParameters? Button1Parameter { get; }
        IButtonParameters? Button2Parameter { get; }
        string? Status { get; }
        double? Progress { get; }
        string? ValueStringOverride { get; }
        string? XmlPayload { get; }
        Dictionary<string, string>? BindValues { get; }
        Guid? SysTrayPluginId { get; }
        string? CustomNotification { get; }
    }

    [Serializable]
    public class NotificationOperation : INotificationOperation
    {
        [JsonProperty] public NotificationParameters NotificationParameters { get; protected set; }
        [JsonProperty] public NotificationOperationType NotificationOperationType { get; protected set; }
        [JsonProperty] public NotificationSourceType NotificationSourceType { get; protected set; }
        [JsonProperty] public NotificationDuration? NotificationDuration { get; protected set; }
        [JsonProperty] public DateTime CreateDateTime { get; protected set; }
        [JsonProperty] public BodyParameters? BodyParameter { get; protected set; }
        [JsonProperty] public IButtonParameters? Button1Parameter { get; protected set; }
        [JsonProperty] public IButtonParameters? Button2Parameter { get; protected set; }
        [JsonProperty] public string? Status { get; protected set; }
        [JsonProperty] public double? Progress { get; protected set; }
        [JsonProperty] public string? ValueStringOverride { get; protected set; }
        [JsonProperty] public string? XmlPayload { get; protected set; }
        [JsonProperty] public Dictionary<string, string>? BindValues { get; protected set; }
        [JsonProperty] public Guid? SysTrayPluginId { get; protected set; }
        [JsonProperty] public string? CustomNotification { get; protected set; }

        [JsonConstructor]
        protected NotificationOperation()
        {
        }

        private NotificationOperation(NotificationParameters notificationParameters, NotificationOperationType operationType, NotificationSourceType sourceType, NotificationDuration? notificationDuration, DateTime? createDateTime)
        {
            NotificationParameters = notificationParameters ?? throw new ArgumentNullException(nameof(notificationParameters));
            NotificationOperationType = operationType;
            NotificationSourceType = sourceType;
            NotificationDuration = notificationDuration;
            CreateDateTime = createDateTime ?? DateTime.Now;
        }

        public NotificationOperation(NotificationParameters notificationParameters, BodyParameters? bodyParameters, NotificationDuration notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewNotification, NotificationSourceType.ToastNotificationSource, notificationDuration, createDateTime)
        {
            BodyParameter = bodyParameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, NewNotificationWithButtonsParameters parameters, NotificationDuration notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewNotification, NotificationSourceType.ToastWithButtonNotificationSource, notificationDuration, createDateTime)
        {
            BodyParameter = parameters?.BodyParameters;
            Button1Parameter = parameters?.Button1Parameters;
            Button2Parameter = parameters?.Button2Parameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, NewProgressBarParameters parameters, NotificationDuration notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewNotification, NotificationSourceType.ProgressBarNotificationSource, notificationDuration, createDateTime)
        {
            SetProgress(parameters);
            BodyParameter = parameters?.BodyParameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, NewProgressBarWithButtonsParameters parameters, NotificationDuration notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewNotification, NotificationSourceType.ProgressBarWithButtonNotificationSource, notificationDuration, createDateTime)
        {
            SetProgress(parameters);
            BodyParameter = parameters?.BodyParameters;
            Button1Parameter = parameters?.Button1Parameters;
            Button2Parameter = parameters?.Button2Parameters;
        }

        public NotificationOperation(NotificationParameters notificationParameters, UpdateProgressBarParameters parameters, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.UpdateNotification, NotificationSourceType.UpdateProgressBarNotificationSource, null, createDateTime)
        {
            SetProgress(parameters);
        }

        public NotificationOperation(NotificationParameters notificationParameters, string? xmlPayload, NotificationDuration notificationDuration, Dictionary<string, string>? bindValues = null, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.NewNotification, NotificationSourceType.MetaDataNotificationSource, notificationDuration, createDateTime)
        {
            XmlPayload = xmlPayload;
            BindValues = bindValues;
        }

        public NotificationOperation(NotificationParameters notificationParameters, Dictionary<string, string>? bindValues, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.UpdateNotification, NotificationSourceType.MetaDataUpdateNotificationSource, null, createDateTime)
        {
            BindValues = bindValues;
        }

        /// <summary>
        /// Removes a notification (<see cref="NotificationSourceType.RemoveNotificationSource"/>) or a custom
        /// popup (<see cref="NotificationSourceType.RemoveCustomPopup"/>).
        /// </summary>
        public NotificationOperation(NotificationParameters notificationParameters, NotificationSourceType removeSourceType, DateTime? createDateTime = null)
            : this(notificationParameters, NotificationOperationType.RemoveNotification, removeSourceType, null, createDateTime)
        {
        }

        /// <summary>
        /// A custom notification or popup, shown by the systray plugin <paramref name="sysTrayPluginId"/>; the
        /// update kinds update the one shown before.
        /// </summary>
        public NotificationOperation(NotificationParameters notificationParameters, Guid sysTrayPluginId, string customNotification, NotificationSourceType sourceType, NotificationDuration? notificationDuration, DateTime? createDateTime = null)
            : this(notificationParameters,
                  sourceType is NotificationSourceType.UpdateCustomNotificationSource or NotificationSourceType.UpdateCustomPopup ? NotificationOperationType.UpdateNotification : NotificationOperationType.NewNotification,
                  sourceType, notificationDuration, createDateTime)
        {
            SysTrayPluginId = sysTrayPluginId;
            CustomNotification = customNotification;
        }

        private void SetProgress(UpdateProgressBarParameters? parameters)
        {
            Status = parameters?.Status;
            Progress = parameters?.Progress;
            ValueStringOverride = parameters?.ValueStringOverride;
        }
    }
}
