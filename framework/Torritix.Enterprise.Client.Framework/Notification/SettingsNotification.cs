using System;

namespace Torritix.Enterprise.Client.Framework.Notification
{
    /// <summary>
    /// The notifications about plugin settings.
    /// </summary>
    public static class SettingsNotification
    {
        public static readonly Guid ValueChanged = new Guid("7E2F4B19-3C6D-4A8E-B5F1-2D9C0A6E8B43");
    }
}
