/*
 * Maps the handler's initialization state to an executor status for the running-plugin branch of
 * GetStatusAsync, blocking on the state task with Result. Only Initialized gives Available, and
 * exceptions are handled by the catches in GetStatusAsync.
 */
namespace Torritix.RENLABEX.Orchestration;

using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using System.Runtime.CompilerServices;

public partial class AnalyticsExecutor
{
    private IExecutor.ExecutorStatus GetAnalyticsState()
    {
        var requestHandler = this.RequestHandler as IInitializationNotificationSupport;

        var state = requestHandler.GetCurrentInitializationStateAsync()
                                  .Result;

        this._log?.Trace($"{nameof(AnalyticsExecutor)}.{nameof(GetStatusAsync)}: the state is {state}");

        if (state != InitializationState.Initialized)
        {
            return IExecutor.ExecutorStatus.Unavailable;
        }

        return IExecutor.ExecutorStatus.Available;
    }
}
