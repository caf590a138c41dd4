/*
 * Defines the state enums exchanged in download, install and entitlement messages. Each enum lists
 * its own states first, then alias names that reuse an existing value, so code using either
 * vocabulary lands on the same number. Enum.Parse accepts any alias, but Enum.ToString on a value
 * with several names may return any of them, so compare values rather than names. The extra states
 * after the aliases start from explicit numbers of 20 or more, so the implicit numbering that
 * follows cannot collide with the core states.
 */
using System;
using System.ComponentModel;

namespace Torritix.Digital.Delivery.Core.D3MessageData
{
    /// <summary>
    /// Values run 0 to 9 in declaration order, plus NotFound at 20; the first seven names have the
    /// same order and numbers as ApplicationConstants.AutoDownloadStatus.
    /// </summary>
    [Serializable]
    public enum DownloadStatus
    {
        Unknown,
        DownloadPending,
        DownloadStarted,
        DownloadPaused,
        DownloadSuccessful,
        DownloadFailed,
        FailedSecurityCheck,
        DownloadPausing,
        DownloadCanceling,
        DownloadCanceled,
        // The names the D3 service plugin (128) uses for the same states.
        Pending = DownloadPending, NotStarted = DownloadPending, InProgress = DownloadStarted, Downloading = DownloadStarted,
        Pausing = DownloadPausing, Paused = DownloadPaused, Canceling = DownloadCanceling, Canceled = DownloadCanceled,
        Completed = DownloadSuccessful, Done = DownloadSuccessful, Error = DownloadFailed, Failure = DownloadFailed, NotFound = 20
    }

    /// <summary>
    /// Core states run 0 to 6, matching the first seven numbers of DownloadStatus.
    /// </summary>
    [Serializable]
    public enum InstallStatus
    {
        Unknown,
        InstallPending,
        InstallStarted,
        InstallPaused,
        InstallSuccessful,
        InstallFailed,
        FailedSecurityCheck,
        // The names the D3 service plugin (128) uses for the same states, then its own.
        Pending = InstallPending, InstallInitiated = InstallPending, Installing = InstallStarted, InstallInProgress = InstallStarted,
        /// <summary>
        /// Finalizing is fixed at 20 and the names after it count up from there: DownloadComplete
        /// 21, ApplicationUpdating 22, Canceled 23; inserting a name among them renumbers the rest.
        /// </summary>
        Completed = InstallSuccessful, InstallComplete = InstallSuccessful, Error = InstallFailed, Finalizing = 20, DownloadComplete, ApplicationUpdating, Canceled
    }

    /// <summary>
    /// Skips 3, so DownloadSuccessful is 4. Only the core states carry a Description attribute,
    /// read through reflection; None and DownloadPending share the same text, and the alias names
    /// carry none.
    /// </summary>
    [Serializable]
    public enum DownloadAndInstallStatus
    {
        [Description("Download")]
        None,
        [Description("Download")]
        DownloadPending = 1,
        [Description("Downloading...")]
        DownloadStarted = 2,
        [Description("Install")]
        DownloadSuccessful = 4,
        [Description("Installing...")]
        InstallStarted = 5,
        [Description("InstallPaused")]
        InstallPaused = 6,
        [Description("Installed")]
        Installed = 7,
        [Description("Pausing...")]
        DownloadPausing = 8,
        [Description("DownloadPaused")]
        DownloadPaused = 9,
        [Description("DownloadCanceling")]
        DownloadCanceling = 10,
        [Description("DownloadCanceled")]
        DownloadCanceled = 11,
        [Description("Failure")]
        Failure = 20,
        // The names the D3 service plugin (128) uses for the same states, then its own.
        Unknown = None, Downloading = DownloadStarted, Downloaded = DownloadSuccessful, Installing = InstallStarted, Pausing = DownloadPausing,
        /// <summary>
        /// Finalizing 21 and InstallFailed 22 are states of their own; DownloadCancelling below is
        /// an alias of DownloadCanceling, value 10.
        /// </summary>
        Paused = DownloadPaused, Canceled = DownloadCanceled, Error = Failure, Finalizing = 21,
        // The names the thick-client pages (025) use.
        DownloadCancelling = DownloadCanceling, InstallFailed = 22
    }

    /// <summary>
    /// Shares the numbers 0 to 7 with DownloadAndInstallStatus, but from 8 the two diverge: here 8
    /// is UpdateReady and DownloadPausing is 10, while there 8 is DownloadPausing. A numeric cast
    /// between the two enums keeps corresponding core names only up to 7.
    /// </summary>
    [Serializable]
    public enum EntitlementStatus
    {
        [Description("Download")]
        None,
        [Description("Download")]
        DownloadPending = 1,
        [Description("Downloading...")]
        DownloadStarted = 2,
        [Description("Install")]
        DownloadSuccessful = 4,
        [Description("Installing...")]
        InstallStarted = 5,
        [Description("InstallPaused")]
        InstallPaused = 6,
        [Description("Installed")]
        Installed = 7,
        [Description("Update Ready")]
        UpdateReady = 8,
        [Description("Removed")]
        Removed = 9,
        [Description("Pausing...")]
        DownloadPausing = 10,
        [Description("Paused")]
        DownloadPaused = 11,
        [Description("Non-Downloadable")]
        NonDownloadableNoActionTaken = 12,
        [Description("Non-Downloadable")]
        NonDownloadableActionTaken = 13,
        [Description("Guidance")]
        GuidanceNoActionTaken = 14,
        [Description("Guidance")]
        GuidanceActionTaken = 15,
        [Description("DownloadCanceling")]
        DownloadCanceling = 16,
        [Description("DownloadCanceled")]
        DownloadCanceled = 17,
        [Description("General Failure")]
        GeneralFailure = 20,
        // The names the D3 service plugin (128) uses for the same states, then its own.
        Downloading = DownloadStarted, InProgress = DownloadStarted, Downloaded = DownloadSuccessful, DownloadCompleted = DownloadSuccessful,
        Installing = InstallStarted, InstallSucceeded = Installed, Pausing = DownloadPausing, Paused = DownloadPaused,
        UserInteractionDownloadPaused = DownloadPaused, Canceling = DownloadCanceling,
        /// <summary>
        /// Available starts an implicit run at 21 that ends with NotInstalled at 35; for example
        /// Finalizing is 27 and InstallFailed is 34, unlike the numbers those same names have in
        /// InstallStatus and DownloadAndInstallStatus.
        /// </summary>
        Available = 21, NotStarted, DownloadQueued, DownloadFailed, DownloadCompletedNotValidated, AwaitingInstall, Finalizing, Hidden,
        InstallStartedAvDetected, InstallStartedCanRun, InstallStartedQuarantine, DetailResend, Entitled, InstallFailed, NotInstalled,
        // The names the thick-client pages (025) use for the same states, then their own.
        Pending = DownloadPending, DownloadSuccess = DownloadSuccessful,
        /// <summary>
        /// InstallPausing restarts the numbering at 40, leaving 36 to 39 unused, and the run
        /// continues to GuidanceAvailableForUpdatedApp at 53; Guidance here is 48.
        /// </summary>
        InstallPausing = 40, Paussed, InstallCompleted, InstallingPendingDownload, Reinstall, RedemptionAvailableNew, RedemptionAvailableUpdate, WakeUpSuccess,
        Guidance, GuidanceRefresh, GuidanceRedeemed, GuidanceInstalled, GuidanceAvailableForNewStore, GuidanceAvailableForUpdatedApp
    }
}
