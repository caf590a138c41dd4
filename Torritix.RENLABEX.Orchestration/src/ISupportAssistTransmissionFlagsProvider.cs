using Torritix.Client.Framework.Common;
using System.Threading.Tasks;

namespace Torritix.RENLABEX.Orchestration
{
    /// <summary>
    /// Reports the two transmission switches separately, so scheduled midnight sending and realtime
    /// sending can each be on or off independently. Both are asynchronous and take a cancellation
    /// token, so callers must await the flag before deciding whether to transmit.
    /// </summary>
    internal interface ISupportAssistTransmissionFlagsProvider : IFrameworkPlugin
    {
        /// <summary>
        /// Determines whether midnight transmission is enabled.
        /// </summary>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>True when midnight transmission is enabled.</returns>
        public Task<bool> IsMidnightTransmissionEnabledAsync(System.Threading.CancellationToken ct);

        /// <summary>
        /// Determines whether realtime transmission is enabled.
        /// </summary>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>True when realtime transmission is enabled.</returns>
        public Task<bool> IsRealtimeTransmissionEnabledAsync(System.Threading.CancellationToken ct);
    }
}
