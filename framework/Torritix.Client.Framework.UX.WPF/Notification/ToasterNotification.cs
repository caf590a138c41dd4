using System;
using System.Collections.Generic;
using BELVEDOR.Manager.Interfaces;
using Windows.UI.Notifications;

namespace Torritix.Client.Framework.UX.WPF.Notification.Interfaces
{
    /// <summary>
    /// Handles the activation of the toasts shown under the strategy id it is registered with: the toast's
    /// arguments and the user's input.
    /// </summary>
    public interface IToastNotificationStrategy
    {
        void OnActivated(IEnumerable<KeyValuePair<string, string>>? args, IEnumerable<KeyValuePair<string, object>>? userInput);
    }

    /// <summary>
    /// The console's Windows toasts: shows, updates and removes toasts, and routes their activations to the
    /// registered strategies.
    /// </summary>
    public interface IToasterNotification
    {
        /// <summary>
        /// False where the user or Windows turned the application's toasts off.
        /// </summary>
        bool NotificationsAllowed { get; }

        void RegisterActivationStrategy(Guid strategyId, IToastNotificationStrategy strategy);

        bool NewNotificationFromMetaData(ToasterNotificationMetaData metaData);

        NotificationUpdateResult UpdateNotificationFromMetaData(UpdateToasterNotificationMetaData metaData);

        void RemoveToastNotificationToastGuid(Guid toastGuid, Guid strategyId);
    }

    /// <summary>
    /// A console that shows toasts.
    /// </summary>
    public interface IToasterNotificationExposer
    {
        IToasterNotification ToasterNotification { get; }
    }
}

namespace Torritix.Client.Framework.UX.WPF.Notification
{
    using System.Linq;
    using System.Security;

    /// <summary>
    /// Builds the toast XML of the toast kinds the console shows: text, text with buttons, progress bar (bound to
    /// {progressStatus}, {progressValue}, {progressValueStringOverride}) and progress bar with buttons. A click hands
    /// the arguments back with the toast and strategy ids (toastGuid, strategyId), or launches the protocol URI.
    /// </summary>
    public static class ToasterNotificationMetaDataFactory
    {
        public static ToasterNotificationMetaData CreateForNewNotification(ToastNotificationBody body, Guid toastGuid, Guid strategyId, DateTimeOffset? expiration, bool removeToastOnAppExit)
            => Create(body, null, null, toastGuid, strategyId, expiration, removeToastOnAppExit);

        public static ToasterNotificationMetaData CreateForNewNotificationWithButtons(ToastNotificationBody body, IEnumerable<ToastNotificationButton> buttons, Guid toastGuid, Guid strategyId, DateTimeOffset? expiration, bool removeToastOnAppExit)
            => Create(body, buttons, null, toastGuid, strategyId, expiration, removeToastOnAppExit);

        public static ToasterNotificationMetaData CreateForNewProgressBar(ToastNotificationBody body, ToastNotificationProgressBar progressBar, Guid toastGuid, Guid strategyId, DateTimeOffset? expiration, bool removeToastOnAppExit)
            => Create(body, null, progressBar, toastGuid, strategyId, expiration, removeToastOnAppExit);

        public static ToasterNotificationMetaData CreateForNewProgressBarWithButtons(ToastNotificationBody body, IEnumerable<ToastNotificationButton> buttons, ToastNotificationProgressBar progressBar, Guid toastGuid, Guid strategyId, DateTimeOffset? expiration, bool removeToastOnAppExit)
            => Create(body, buttons, progressBar, toastGuid, strategyId, expiration, removeToastOnAppExit);

        private static ToasterNotificationMetaData Create(ToastNotificationBody body, IEnumerable<ToastNotificationButton> buttons, ToastNotificationProgressBar progressBar,
            Guid toastGuid, Guid strategyId, DateTimeOffset? expiration, bool removeToastOnAppExit)
        {
            var bindValues = new Dictionary<string, string>();
            var xml = $"<toast{Activation(body.Arguments, body.ProtocolUri, toastGuid, strategyId)}><visual><binding template=\"ToastGeneric\">" +
                $"<text>{SecurityElement.Escape(body.Title)}</text><text>{SecurityElement.Escape(body.Body)}</text>";
            if (progressBar != null)
            {
                xml += "<progress status=\"{progressStatus}\" value=\"{progressValue}\" valueStringOverride=\"{progressValueStringOverride}\"/>";
                bindValues["progressStatus"] = progressBar.Status;
                bindValues["progressValue"] = progressBar.Progress.ToString(System.Globalization.CultureInfo.InvariantCulture);
                bindValues["progressValueStringOverride"] = progressBar.ValueStringOverride ?? string.Empty;
            }

            xml += "</binding></visual>";
            if (buttons != null)
            {
                xml += "<actions>" + string.Concat(buttons.Select(b => $"<action content=\"{SecurityElement.Escape(b.Text)}\"{Activation(b.Arguments, b.ProtocolUri, toastGuid, strategyId, "arguments")}/>")) + "</actions>";
            }

            xml += "</toast>";
            return new ToasterNotificationMetaData(toastGuid, strategyId, xml, bindValues, removeToastOnAppExit) { ToastExpirationTime = expiration };
        }

        private static string Activation(Dictionary<string, string> arguments, string protocolUri, Guid toastGuid, Guid strategyId, string attribute = "launch")
        {
            if (arguments == null)
            {
                return $" activationType=\"protocol\" {attribute}=\"{SecurityElement.Escape(protocolUri ?? string.Empty)}\"";
            }

            var all = arguments.Concat(new[] { new KeyValuePair<string, string>("toastGuid", toastGuid.ToString()), new KeyValuePair<string, string>("strategyId", strategyId.ToString()) });
            return $" activationType=\"foreground\" {attribute}=\"{SecurityElement.Escape(string.Join("&", all.Select(a => Uri.EscapeDataString(a.Key) + "=" + Uri.EscapeDataString(a.Value ?? string.Empty))))}\"";
        }
    }

    /// <summary>
    /// Updates of a progress-bar toast.
    /// </summary>
    public static class UpdateToasterNotificationMetaDataFactory
    {
        public static UpdateToasterNotificationMetaData CreateForUpdateProgressBar(double progress, Guid toastGuid, Guid strategyId, string valueStringOverride)
            => new UpdateToasterNotificationMetaData(new Dictionary<string, string>
            {
                ["progressValue"] = progress.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["progressValueStringOverride"] = valueStringOverride ?? string.Empty,
            }, toastGuid, strategyId);
    }

    /// <summary>
    /// A new toast: its toast XML (with {PH} tags bound from <see cref="BindValues"/>), the toast and strategy ids.
    /// </summary>
    public class ToasterNotificationMetaData
    {
        public ToasterNotificationMetaData(Guid toastGuid, Guid strategyId, string xmlPayload, Dictionary<string, string> bindValues = null, bool removeToastOnAppExit = false)
        {
            ToastGuid = toastGuid;
            StrategyId = strategyId;
            XmlPayload = xmlPayload;
            BindValues = bindValues;
            RemoveToastOnAppExit = removeToastOnAppExit;
        }

        public Guid ToastGuid { get; }

        public Guid StrategyId { get; }

        public string XmlPayload { get; }

        public Dictionary<string, string> BindValues { get; }

        public bool RemoveToastOnAppExit { get; }

        public DateTimeOffset? ToastExpirationTime { get; set; }
    }

    /// <summary>
    /// New bind values for a toast shown before.
    /// </summary>
    public class UpdateToasterNotificationMetaData
    {
        public UpdateToasterNotificationMetaData(Dictionary<string, string> bindValues, Guid toastGuid, Guid strategyId)
        {
            BindValues = bindValues;
            ToastGuid = toastGuid;
            StrategyId = strategyId;
        }

        public Dictionary<string, string> BindValues { get; }

        public Guid ToastGuid { get; }

        public Guid StrategyId { get; }
    }
}
