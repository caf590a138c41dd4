using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ProximitySensor
{
    /// <summary>
    /// The notifications the proximity sensor plugin sends; the event type names a ProximitySensorStatus.
    /// </summary>
    public static class ProximitySensorEvent
    {
        public static readonly Guid OnActivity = new Guid("3F6C2B7E-5D1A-4E8B-9C2F-7A4D1E6B8C05");
    }

    public enum ProximitySensorStatus
    {
        ProximitySensorDisabledTemporarily,
    }
}
