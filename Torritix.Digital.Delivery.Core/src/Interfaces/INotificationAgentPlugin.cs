/*
 * Declares a framework plugin contract whose implementers send a notification asynchronously, with
 * the kind of notification chosen by a NotificationType value.
 */
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace Torritix.Digital.Delivery.Core.Interfaces
{
    public interface INotificationAgentPlugin : IFrameworkPlugin
    {
        /// <summary>
        /// Notification context
        /// </summary>
        Task SendNotificationWithType(ApplicationConstants.NotificationType notificationType);
    }
}
