using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// The outcome of a contract call's result.
    /// </summary>
    public static class ResultExtensions
    {
        public static bool IsSucceeded(this Result result) => result is SuccessResult || result is SuccessChangeResult;

        public static bool IsFailed(this Result result) => result is FailResult || result is FailChangeResult;

        public static bool IsCancelled(this Result result) => result is CancelChangeResult;
    }
}
