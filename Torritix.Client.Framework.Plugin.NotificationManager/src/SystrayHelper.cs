/*
 * Resolves a systray GUID by asking the protocol URI plugin, obtained from a caller-supplied
 * function on each call, for installed products and mapping the single product's default
 * application name through a fixed name-to-GUID table.
 */
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// Plugin SystrayHelper
    /// </summary>
    internal static class SystrayHelper
    {
        /// <summary>
        /// Keys must match DefaultApplicationName exactly as read from the registry, since this
        /// dictionary's lookup is case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, string> SupportedProducts = new Dictionary<string, string>
                    {
                        { "SytaNix"        , "{827D5FED-4299-4FF0-859B-FB624A41180E}" },
                        { "Torritix Optimizer", "822722EF-5AE3-4845-A428-6E83EC6D23D3" }
                    };

        /// <summary>
        /// Get the systray Id from the single installed product in the system
        /// </summary>
        internal static async Task<Guid> GetSystrayIdAsync(Func<INotificationProtocolURI?> getNotificationProtocolUriPluginFunc)
        {
            INotificationProtocolURI? notificationProtocolUriPlugin = getNotificationProtocolUriPluginFunc.Invoke();
            if (notificationProtocolUriPlugin is not null)
            {
                List<ProtocolInformation> protocolInformations = await notificationProtocolUriPlugin.GetInstalledProtocolURIs().ConfigureAwait(false);
                if (protocolInformations is null || !protocolInformations.Any())
                {
                    throw new NotificationPluginException("GetSystrayIdAsync failed: No installed products");
                }

                // With two or more products no single systray can be chosen, so control falls
                // through to the final throw.
                if (protocolInformations.Count == 1)
                {
                    // A name missing from the table makes the indexer throw KeyNotFoundException
                    // rather than the plugin exception.
                    string systrayId = SupportedProducts[protocolInformations[0].DefaultApplicationName!];
                    return new Guid(systrayId);
                }
            }

            // Also reached when the plugin function returns null.
            throw new NotificationPluginException("GetSystrayIdAsync failed: Protocol information not found");
        }
    }
}
