using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.SystemNotification;

/// <summary>
/// What the System Notification classes share: their log.
/// </summary>
internal static class Shared
{
    public static readonly IDtpLog Log = DtpLog.Create("SystemNotification");
}
