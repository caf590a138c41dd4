using System;
using System.Collections.Generic;
using Torritix.DCF.UA.Bradbury.APIs.Enums;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// The application that calls the update API.
    /// </summary>
    public class ApplicationInfo
    {
        public ApplicationInfo(string name, string version, bool isInteractive)
        {
            Name = name;
            Version = version;
            IsInteractive = isInteractive;
        }

        public string Name { get; }

        public string Version { get; }

        public bool IsInteractive { get; }
    }

    /// <summary>
    /// The web proxy and its credentials for catalog and package downloads.
    /// </summary>
    public class ProxyInfo
    {
        public Uri Address { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// One update package: where it is served and how its file is checked.
    /// </summary>
    public class TorritixUpdatePackageInfo
    {
        public string ReleaseId { get; set; }

        public string Name { get; set; }

        public Uri Path { get; set; }

        /// <summary>SHA-256 of the package file, hex; checked when set.</summary>
        public string Hash { get; set; }

        public bool IsInventoryComponent { get; set; }
    }

    public class SelfUpdateClient
    {
        public string ComponentId { get; set; }
    }

    public class SelfUpdateNotificationInfo : EventArgs
    {
        public string CompomentID { get; set; }

        public string ReleaseID { get; set; }
    }

    public class CurrentProgressInfo
    {
        public ServiceStates ServiceState { get; set; }
    }

    public class ErrorInfo
    {
        public int Code { get; set; }

        public string Message { get; set; }
    }

    public class ExtendedApplicableUpdatesData
    {
        public List<TorritixUpdatePackageInfo> PdkUpdates { get; set; } = new List<TorritixUpdatePackageInfo>();
    }

    public class UpdateComponentApplyResult
    {
        public TorritixUpdatePackageInfo UpdateComponent { get; set; }

        /// <summary>0 when applied; otherwise the failure code.</summary>
        public int Code { get; set; }
    }

    public class ExtendedUpdatesApplyResult
    {
        public List<UpdateComponentApplyResult> UpdateComponentApplyResultList { get; set; } = new List<UpdateComponentApplyResult>();
    }

    public class OperationProgressChangedEventArgs : EventArgs
    {
        public string ClientRequestID { get; set; }

        public bool IsFinalResponse { get; set; }

        public ErrorInfo ErrorInfo { get; set; }

        public ExtendedApplicableUpdatesData ExtendedApplicableUpdatesData { get; set; }

        public ExtendedUpdatesApplyResult ExtendedUpdatesApplyResult { get; set; }
    }

    public class TelemetryEvent : EventArgs
    {
        public string EventTag { get; set; }

        public string EventInfo { get; set; }
    }
}

namespace Torritix.DCF.UA.Bradbury.APIs.Enums
{
    public enum ServiceStates
    {
        Idle,
        Busy
    }
}
