namespace Torritix.Enterprise.Client.Framework.Contract.Common
{
    public enum PluginState
    {
        Uninitialized,
        Active,
        Busy,
        ResetRequested,
        SoftDependencyFailure,
        HardDependencyFailure,
        Disabled,
        NotInstalled,
        Cancelled,
        Running,
        Inactive,
        Started,
        Activated,
        Enabled,
        Failed = HardDependencyFailure,
        Error = HardDependencyFailure,
        ResetNeeded = ResetRequested,
    }

    public enum DependencyFailCode
    {
        None,
        BatteryDependencyFailure,
        BatteryPluginNotSupported,
        BatteryPluginUnavailable,
        BatterySupportLevelFailure,
        CHSServiceNotAvailable,
        CHSServiceNotRunning,
        CHSServiceStartFailed,
        CHSServiceStopFailed,
        ChargeModeInvalid,
        ChargeModePluginIssue,
        ChargeModeRequestFailed,
        ChargeModeUnsupported,
        ChargePolicyPluginIssue,
        ContextSensingServiceNotFound,
        DTTDriverUnavailable,
        DeviceMissing,
        HSAServiceNotAvailable,
        HSAServiceNotRunning,
        HSAServiceStartFailed,
        HSAServiceStopFailed,
        IPSServiceNotAvailable,
        IPSServiceNotRunning,
        IPSServiceStartFailed,
        IPSServiceStopFailed,
        IndeterminedFailure,
        InitializationFailed,
        InstallIssue,
        InvalidData,
        ProximitySensorServiceStopped,
        SystemInformationUnavailable,
        Unsupported,
        UnsupportedBios,
        UnsupportedPlatform,
    }

    /// <summary>
    /// The state a plugin reports through IContract.GetPluginState.
    /// </summary>
    public class PluginStateInfo
    {
        public static readonly PluginStateInfo Active = new PluginStateInfo(PluginState.Active);
        public static readonly PluginStateInfo Busy = new PluginStateInfo(PluginState.Busy);
        public static readonly PluginStateInfo ResetRequested = new PluginStateInfo(PluginState.ResetRequested);

        public PluginStateInfo(PluginState state, DependencyFailCode failCode = DependencyFailCode.None, string reason = null)
        {
            State = state;
            FailCode = failCode;
            Reason = reason;
        }

        public PluginState State { get; }

        public DependencyFailCode FailCode { get; }

        public string Reason { get; }

        public static PluginStateInfo SoftDependencyFailure(DependencyFailCode failCode, string reason = null) => new PluginStateInfo(PluginState.SoftDependencyFailure, failCode, reason ?? failCode.ToString());

        public static PluginStateInfo HardDependencyFailure(DependencyFailCode failCode, string reason = null) => new PluginStateInfo(PluginState.HardDependencyFailure, failCode, reason ?? failCode.ToString());

        public override string ToString() => Reason == null ? State.ToString() : $"{State}: {Reason}";
    }

    public class PluginStateChangedEventArgs : System.EventArgs
    {
        public PluginStateChangedEventArgs(PluginStateInfo valueFrom, PluginStateInfo valueTo)
        {
            ValueFrom = valueFrom;
            ValueTo = valueTo;
        }

        public PluginStateInfo ValueFrom { get; }

        public PluginStateInfo ValueTo { get; }
    }
}
