using System;

namespace Torritix.Enterprise.Client.Framework.Contract.BiosAlert
{
    /// <summary>
    /// The notification the BIOS alert plugin raises for each firmware alert (event type: the alert's friendly name).
    /// </summary>
    public static class BiosAlertEvent
    {
        public static readonly Guid OnEvent = new Guid("5B0C8C3E-7D1A-4F3B-9C52-3E0B6F8A1D24");
    }
}
