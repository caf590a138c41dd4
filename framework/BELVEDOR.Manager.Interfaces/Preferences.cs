using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// A user's (SID) preferences: one JSON document per preference id.
    /// </summary>
    public interface IPreference : IFrameworkPlugin
    {
        Task<string?> GetUserPreferenceAsync(string sid, Guid preferenceId);

        Task SetUserPreferenceAsync(string sid, Guid preferenceId, string preferenceData);

        Task<bool> UserPreferenceExistAsync(string sid, Guid preferenceId);
    }

    /// <summary>
    /// The preference documents as the console reaches them: the user's by SID, and the machine's.
    /// </summary>
    public interface IPreferenceUnelevated : IFrameworkPlugin
    {
        Task<string?> GetUserPreferenceAsync(string sid, Guid preferenceId);

        Task SetUserPreferenceAsync(string sid, Guid preferenceId, string preferenceData);

        Task DeleteUserPreferenceAsync(string sid, Guid preferenceId);

        Task<bool> UserPreferenceExistAsync(string sid, Guid preferenceId);

        Task<string?> GetSystemPreferenceAsync(Guid preferenceId);

        Task<bool> SystemPreferenceExistAsync(Guid preferenceId);
    }

    /// <summary>
    /// Whether a user allows the notifications of a systray at a priority.
    /// </summary>
    public interface INotificationPreference : IFrameworkPlugin
    {
        Task<bool> GetNotificationPreferenceAsync(string sid, Guid systrayId, NotificationPriority priority);

        Task SetNotificationPreferenceAsync(string sid, Guid systrayId, NotificationPriority priority, bool allowNotifications);

        Task<bool> NotificationPreferenceExistsAsync(string sid, Guid systrayId, NotificationPriority priority);
    }

    /// <summary>
    /// <see cref="INotificationPreference"/> for the calling user.
    /// </summary>
    public interface INotificationPreferenceUnelevated : IFrameworkPlugin
    {
        Task<bool> GetNotificationPreferenceAsync(Guid systrayId, NotificationPriority priority);

        Task SetNotificationPreferenceAsync(Guid systrayId, NotificationPriority priority, bool allowNotifications);

        Task<bool> NotificationPreferenceExistsAsync(Guid systrayId, NotificationPriority priority);
    }

    /// <summary>
    /// The notification preference document (id {BBCD730C-...}) created at a user's first logon.
    /// </summary>
    public class NotificationPreference
    {
        public bool ReceiveNotifications { get; set; }
    }

    /// <summary>
    /// The allowed flag per systray and priority.
    /// </summary>
    public class MultiSystrayNotificationPreference
    {
        public Dictionary<Guid, Dictionary<NotificationPriority, bool>>? ReceiveNotificationsDictionary { get; set; }
    }

    public interface ITelemetryConsent : IFrameworkPlugin
    {
        event EventHandler TelemetryConsentChanged;

        Task<bool> GetTelemetryConsentAsync();
    }

    public interface ITelemetryConsentUpdateUnelevated : IFrameworkPlugin
    {
        event EventHandler TelemetryConsentChanged;

        Task<bool> GetTelemetryConsentAsync();

        Task UpdateTelemetryConsentUnelevatedAsync(bool customerConsent, CancellationToken cancellationToken);
    }
}

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// The telemetry preference document (id {E458696A-...}) created at a user's first logon.
    /// </summary>
    public class TelemetryPreference
    {
        public bool CustomerExperienceImprovement { get; set; }
    }
}
