namespace Torritix.Enterprise.Client.Framework.Contract.Settings
{
    /// <summary>
    /// Whether a settings change result succeeded, failed or was cancelled (the <see cref="ResultExtensions"/> rules).
    /// </summary>
    public static class SettingsChangeResultEx
    {
        public static bool IsSucceeded(Result result) => result.IsSucceeded();

        public static bool IsFailed(Result result) => result.IsFailed();

        public static bool IsCancelled(Result result) => result.IsCancelled();
    }
}
