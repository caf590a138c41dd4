using System;
using System.Collections.Generic;
using BELVEDOR.Manager.Interfaces;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// A toast activation as the systray hands it back: the ids of the user action and the launch arguments of the
    /// toast (Action, ToastId, ContractName, FriendlyName, UIPlugin).
    /// </summary>
    public class ToastUserActionMetadata
    {
        public Guid Guid { get; private set; }
        public Guid PluginId { get; private set; }
        public Guid NotificationId { get; private set; }
        public string ToastId { get; private set; }
        public string ContractName { get; private set; }
        public string FriendlyName { get; private set; }
        public string Action { get; private set; }
        public Guid UIPlugin { get; private set; }
        public bool IsDataValid => !string.IsNullOrEmpty(ToastId) && !string.IsNullOrEmpty(ContractName) && !string.IsNullOrEmpty(FriendlyName);

        /// <summary>
        /// The telemetry record of the click: the toast's friendly name, the action clicked, the plugin page opened.
        /// </summary>
        public string NotificationName => FriendlyName;
        public string NotificationClickOn => Action;
        public string NotificationOpenTo => UIPlugin == Guid.Empty ? null : UIPlugin.ToString();

        public static ToastUserActionMetadata ParseUserActionData(UserAction userAction)
        {
            IDictionary<string, string> data = userAction.ActivationData ?? new Dictionary<string, string>();
            data.TryGetValue(nameof(UIPlugin), out string uiPlugin);
            Guid.TryParse(uiPlugin, out Guid uiPluginId);
            return new ToastUserActionMetadata
            {
                Guid = userAction.Guid,
                PluginId = userAction.PluginId,
                NotificationId = userAction.NotificationId,
                ToastId = data.TryGetValue(nameof(ToastId), out string toastId) ? toastId : null,
                ContractName = data.TryGetValue(nameof(ContractName), out string contract) ? contract : null,
                FriendlyName = data.TryGetValue(nameof(FriendlyName), out string friendlyName) ? friendlyName : null,
                Action = data.TryGetValue(nameof(Action), out string action) ? action : null,
                UIPlugin = uiPluginId,
            };
        }
    }
}
