/*
 * A single asynchronous operation that pops an entitlement notification of the given type; callers
 * pass no entitlement list.
 */
using static Torritix.Digital.Delivery.Core.ApplicationConstants;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Interfaces;
using System.Threading.Tasks;

namespace Torritix.Digital.Delivery.SvcPlugin.Interfaces
{
    public interface IToastNotificationManager
    {
        Task PopEntitlementNotificationAsync(NotificationType notificationType);
    }
}
