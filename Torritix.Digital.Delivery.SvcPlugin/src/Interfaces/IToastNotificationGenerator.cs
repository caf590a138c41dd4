/*
 * Contract for building toast notification XML, returned as a string, from a culture, a
 * notification type, a protocol plugin with its protocol information, and a list of entitlements.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using static Torritix.Digital.Delivery.Core.ApplicationConstants;
using Torritix.Digital.Delivery.Core.D3MessageData;
using BELVEDOR.Manager.Interfaces;

namespace Torritix.Digital.Delivery.SvcPlugin.Interfaces
{
    public interface IToastNotificationGenerator
    {
        Task<string> GenerateToastNotificationXmlAsync(CultureInfo culture,
            NotificationType notificationType, INotificationProtocolURI protocolPlugin, ProtocolInformation info, List<EntitlementInfo> entitlementInfos);
    }
}
