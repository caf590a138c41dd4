using System;

namespace Torritix.UUE.SystrayPlugin.Core.Helpers
{
    public class NotificationEventArgs : EventArgs
    {
        public Guid OldGuid { get; set; }

        public bool IsRemoved { get; set; }
    }
}
