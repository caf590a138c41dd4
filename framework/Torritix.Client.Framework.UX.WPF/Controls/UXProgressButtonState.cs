namespace Torritix.Client.Framework.UX.WPF.Controls
{
    /// <summary>What a progress button shows: its plain face, work in progress (known or indeterminate), pausing or paused, or an end state.</summary>
    public enum UXProgressButtonState
    {
        Normal,
        Process,
        Indeterminate,
        Pause,
        Paused,
        Success,
        Installed,
        Uninstalled
    }
}
