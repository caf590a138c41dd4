using System;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Common.IO
{
    /// <summary>
    /// Calls a function until it gives a non-empty result, up to a number of attempts with a delay between them.
    /// </summary>
    public static class RetryOperation
    {
        public static async Task<TResult> Retry<TArg, TResult>(TArg argument, Func<TArg, TResult> operation, TimeSpan delay, int attempts)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    TResult result = operation(argument);
                    if (result is not null && !(result is string text && string.IsNullOrWhiteSpace(text)))
                    {
                        return result;
                    }

                    if (attempt >= attempts)
                    {
                        return result;
                    }
                }
                catch (Exception) when (attempt < attempts)
                {
                }

                await Task.Delay(delay).ConfigureAwait(false);
            }
        }
    }
}
