using System;
using System.ComponentModel;

namespace Torritix.Digital.Delivery.Core.D3MessageData
{
    /// <summary>
    /// Member values are implicit by position, so reordering them changes the serialized numbers.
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
        DownloadCanceled, Pending, InProgress, Pausing, Paused, Canceling, Canceled, Completed, NotFound, Error, NotStarted, Downloading, Done, Failure
    }

    /// <summary>
    /// Implicit values by position; FailedSecurityCheck here is a different member from the one in
    /// DownloadStatus.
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
        FailedSecurityCheck, Pending, InstallInitiated, Installing, InstallInProgress, Finalizing, Completed, InstallComplete, DownloadComplete, ApplicationUpdating, Canceled, Error
    }

    /// <summary>
    /// Explicit numbers with gaps (3 and 12–19 are unused). The Description is the button or label
    /// text, which is why None and DownloadPending share "Download".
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
        Failure = 20, Canceled, Downloaded, Downloading, Error, Finalizing, Installing, Paused, Pausing, Unknown
    }

    /// <summary>
    /// The numbers overlap DownloadAndInstallStatus only up to 7; from 8 on the same names have
    /// different values, so convert by name rather than by casting.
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
        GeneralFailure = 20, Available, AwaitingInstall, Canceling, DetailResend, DownloadCompleted, DownloadCompletedNotValidated, DownloadFailed, DownloadQueued, Downloaded, Downloading, Finalizing, Hidden, InProgress, InstallStartedAvDetected, InstallStartedCanRun, InstallStartedQuarantine, InstallSucceeded, Installing, NotStarted, Paused, Pausing, UserInteractionDownloadPaused, Entitled, InstallFailed, NotInstalled
    }
}
