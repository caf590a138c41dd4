using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Torritix.DCF.UA.Bradbury.APIs.Enums;

namespace Torritix.DCF.UA.Bradbury.API.Models
{
    /// <summary>
    /// The application that calls the update API (the update engine's ApplicationInfo).
    /// </summary>
    [DataContract]
    public class ApplicationInfo : Torritix.Obviria.Update.ApplicationInfo
    {
        public ApplicationInfo(string name, string version, bool isInteractive)
            : base(name, version, isInteractive)
        {
        }
    }

    /// <summary>
    /// The web proxy and its credentials for catalog and package downloads (the update engine's ProxyInfo).
    /// </summary>
    public class ProxyInfo : Torritix.Obviria.Update.ProxyInfo
    {
    }

    /// <summary>
    /// One update package: where it is served (Path) and how its file is checked (Hash: SHA-256, hex, checked
    /// when set); the update engine's TorritixUpdatePackageInfo.
    /// </summary>
    [DataContract]
    public class TorritixUpdatePackageInfo : Torritix.Obviria.Update.TorritixUpdatePackageInfo
    {
        public TorritixUpdatePackageInfo()
        {
        }

        public TorritixUpdatePackageInfo(Torritix.Obviria.Update.TorritixUpdatePackageInfo package)
            : base(package)
        {
        }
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
