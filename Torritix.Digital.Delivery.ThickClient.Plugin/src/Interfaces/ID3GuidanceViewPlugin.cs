/*
 * Exposes one settable entitlement Guid for the guidance view plugin.
 */
namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    internal interface ID3GuidanceViewPlugin
    {
        public Guid EntitlementId { get; set; }
    }
}
