using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// Whether a contract or settings result failed.
    /// </summary>
    public static class SettingsChangeResultEx
    {
        public static bool IsSucceeded(this Result result) => result is SuccessResult || result is SuccessChangeResult;

        public static bool IsFailed(this Result result) => !result.IsSucceeded();
    }
}
