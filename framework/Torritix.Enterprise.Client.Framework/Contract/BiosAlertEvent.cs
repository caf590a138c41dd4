using System;

namespace Torritix.Enterprise.Client.Framework.Contract.BiosAlert
{
    /// <summary>
    /// Event the BiosAlert plugin broadcasts for each BIOS alert (event type: the alert's friendly name).
    /// </summary>
    public static class BiosAlertEvent
    {
        public static readonly Guid OnEvent = new Guid("b3f0c2a4-6d1e-4f7a-9c55-2e8d41a7c901");
    }
}
