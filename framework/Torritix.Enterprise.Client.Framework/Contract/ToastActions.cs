namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// Actions the toast plugin handles itself instead of handing them to the owning contract.
    /// </summary>
    public enum GenericToastAction
    {
        Reboot,
        RebootLater,
        Close,
        TOAST,
        TOAST_USER_CONSENT,
    }

    public delegate void GenericToastActionHandler(IToast toast, ActionInfo actionInfo);

    /// <summary>
    /// Keys of the user inputs a generic toast carries.
    /// </summary>
    public enum GenericToastInputKey
    {
        Suppressions,
        BiadToastAlertMuteKey,
    }

    public enum GenericToastDropdownItemKey
    {
        Disable,
        BiadToastAlertMuteYes,
        BiadToastAlertMuteNo,
    }

    /// <summary>
    /// Friendly names of the reboot toasts (ISample.SendRebootToast / SendAppPerformanceRebootToast).
    /// </summary>
    public enum RebootToastType
    {
        RebootToast,
        AppPerformanceRebootToast,
    }

    /// <summary>
    /// Whether the UI app that shows toasts can be launched.
    /// </summary>
    public enum AppLaunchStatus
    {
        OkToLanuch,
        FIDA,
        NotInstalled,
        Failed,
    }
}
