namespace Torritix.Enterprise.Client.Framework.Contract.Settings
{
    /// <summary>
    /// Whether a settings change result succeeded, failed or was cancelled (the <see cref="ResultExtensions"/> rules).
    /// </summary>
    public static class SettingsChangeResultEx
    {
        public static bool IsSucceeded(Result result) => result.IsSucceeded();

        public static bool IsFailed(Result result) => result.IsFailed();

        /// <summary>
        /// Whether the change failed, with the reason a failed change gives.
        /// </summary>
        public static bool IsFailed(Result result, out DisplayableValue<string> reason)
        {
            reason = (result as FailChangeResult)?.Reason;
            return result.IsFailed();
        }

        public static bool IsCancelled(Result result) => result.IsCancelled();
    }
}
