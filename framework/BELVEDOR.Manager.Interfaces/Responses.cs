using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// A user's click on a notification: the arguments of the clicked toast or button, and what the user typed.
    /// </summary>
    [Serializable]
    public class UserAction
    {
        [JsonConstructor]
        public UserAction(Guid pluginId, Guid notificationId, string sid, Dictionary<string, string> activationData, Dictionary<string, string>? userData = null)
        {
            PluginId = pluginId;
            NotificationId = notificationId;
            Sid = sid;
            ActivationData = activationData ?? new Dictionary<string, string>();
            UserData = userData ?? new Dictionary<string, string>();
        }

        [JsonProperty] public Guid Guid { get; private set; } = Guid.NewGuid();
        public Guid PluginId { get; }
        public Guid NotificationId { get; }
        public string Sid { get; }
        public Dictionary<string, string> ActivationData { get; }
        public Dictionary<string, string> UserData { get; }
        [JsonProperty] public DateTime CreateDateTime { get; private set; } = DateTime.Now;
    }

    public interface IOperationResult
    {
        Guid Guid { get; }
        Guid PluginId { get; }
        Guid NotificationId { get; }
        string Sid { get; }
        NotificationOperationType NotificationOperationType { get; }
        ResultType ResultType { get; }
        DateTime CreateDateTime { get; }
    }

    /// <summary>
    /// How a user's systray carried out one operation.
    /// </summary>
    [Serializable]
    public class OperationResult : IOperationResult
    {
        [JsonConstructor]
        public OperationResult(Guid pluginId, Guid notificationId, string sid, NotificationOperationType notificationOperationType, ResultType resultType)
        {
            PluginId = pluginId;
            NotificationId = notificationId;
            Sid = sid;
            NotificationOperationType = notificationOperationType;
            ResultType = resultType;
        }

        [JsonProperty] public Guid Guid { get; private set; } = Guid.NewGuid();
        public Guid PluginId { get; }
        public Guid NotificationId { get; }
        public string Sid { get; }
        public NotificationOperationType NotificationOperationType { get; }
        public ResultType ResultType { get; }
        [JsonProperty] public DateTime CreateDateTime { get; private set; } = DateTime.Now;
    }

    /// <summary>
    /// Published by a plugin that asks for notifications: the manager hands it its users' clicks and results.
    /// </summary>
    public interface INotificationResponse : IFrameworkPlugin
    {
        ValueTask NotificationActivated(UserAction userAction, CancellationToken cancellationToken);

        ValueTask NotificationOperationAcknowledged(OperationResult operationResult, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Tells the systray <see cref="SystrayId"/> that an operation waits for it.
    /// </summary>
    public class NewNotificationOperationEventArgs : EventArgs
    {
        public NewNotificationOperationEventArgs(Guid systrayId)
        {
            SystrayId = systrayId;
        }

        public Guid SystrayId { get; }
    }

    /// <summary>
    /// The notification manager as the systray of the calling user sees it.
    /// </summary>
    public interface INotificationSystray : IFrameworkPlugin
    {
        event EventHandler<NewNotificationOperationEventArgs> NewNotificationOperation;

        /// <summary>
        /// The next operation for the calling user and systray, in <paramref name="cultureInfo"/>; null when none waits.
        /// </summary>
        Task<INotificationOperation?> GetNextNotificationOperationAsync(CultureInfo cultureInfo, CancellationToken cancellationToken);

        Task NotificationActivatedAsync(UserAction userAction, CancellationToken cancellationToken);

        Task NotificationOperationAcknowledgedAsync(OperationResult operationResult, CancellationToken cancellationToken);
    }

    public class NotificationPluginException : Exception
    {
        public NotificationPluginException(string message, Exception? innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Tells the discovery notification plugin that the thick client was opened by the user <c>sid</c>.
    /// </summary>
    public interface IDiscoveryNotificationPlugin : IFrameworkPlugin
    {
        Task ThickClientOpened(string sid, CancellationToken cancellationToken);
    }
}
