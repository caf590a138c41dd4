/*
 * Tracks which client apps are registered and decides whether the executor may serve requests.
 * ValidateStatusAsync, called first by every alert and analysis method, requires GetStatusAsync to
 * report Available and the app id to be in RegisteredAppIds. Status comes from the request
 * handler: from its plugin condition when it supports condition notifications, otherwise directly
 * from its initialization state. Registration updates the local set and the handler together, and
 * every access to the set locks on the set itself.
 */
namespace Torritix.RENLABEX.Orchestration;

using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;

public partial class AnalyticsExecutor
{
    /// <summary>
    /// The set belongs to each instance, and no lock on it is held across an await.
    /// </summary>
    private HashSet<ClientAppId> RegisteredAppIds = new HashSet<ClientAppId>();

    /// <summary>
    /// Status is checked before registration, so when both fail the status message is the one
    /// reported.
    /// </summary>
    private async Task ValidateStatusAsync(string funcName, ClientAppId clientAppId)
    {
        var status = await GetStatusAsync()
                           .ConfigureAwait(false);

        if (status != IExecutor.ExecutorStatus.Available)
        {
            throw new ExecutorNotInitializedException($"{funcName}(): Analytics is unavailable due to the status is {status}.");
        }

        lock (this.RegisteredAppIds)
        {
            if (!this.RegisteredAppIds.Contains(clientAppId))
            {
                throw new ExecutorNotInitializedException($"{funcName}(): The ClientAppId [{clientAppId}] is not registered.");
            }
        }
    }

    /// <inheritdoc />
    public bool IsRegistered(ClientAppId clientAppId)
    {
        lock (RegisteredAppIds)
        {
            return RegisteredAppIds.Contains(clientAppId);
        }
    }

    /// <inheritdoc />
    public async Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        // The id is added before the handler call and removed again if that call returns false or
        // throws, so a retry calls the handler again.
        lock (this.RegisteredAppIds)
        {
            if (this.RegisteredAppIds.Contains(clientAppId))
            {
                // A duplicate registration returns false without calling the handler.
                return false;
            }

            this.RegisteredAppIds.Add(clientAppId);
        }

        bool registered = false;
        try
        {
            registered = await this.RequestHandler.RegisterAsync(clientAppId, ct)
                                   .ConfigureAwait(false);
            return registered;
        }
        finally
        {
            if (!registered)
            {
                lock (this.RegisteredAppIds)
                {
                    this.RegisteredAppIds.Remove(clientAppId);
                }
            }
        }
    }

    /// <inheritdoc />
    public async Task<bool> UnregisterAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        lock (this.RegisteredAppIds)
        {
            if (!this.RegisteredAppIds.Contains(clientAppId))
            {
                this._log?.Error($"{nameof(this.UnregisterAsync)}: the {clientAppId} is not registered.");
                return false;
            }
        }

        // The id stays in the set until the handler call completes without throwing. After an
        // exception it is still registered and false is returned.
        try
        {
            await this.RequestHandler.UnregisterAsync(clientAppId, ct)
                      .ConfigureAwait(false);

            lock (this.RegisteredAppIds)
            {
                this.RegisteredAppIds.Remove(clientAppId);
            }

            return true;
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"{nameof(this.UnregisterAsync)}: Exception during unregister the {clientAppId}.");
        }

        return false;
    }

    /// <summary>
    /// Failures are logged and mapped to Unknown or Unavailable instead of being thrown.
    /// </summary>
    private async Task<IExecutor.ExecutorStatus> GetStatusAsync()
    {
        var requestHandler = this.RequestHandler as Torritix.Client.Framework.Common.IFrameworkPluginConditionNotification;

        if (requestHandler == null)
        {
            // A handler without condition notification is cast directly to
            // IInitializationNotificationSupport. If that cast fails, the InvalidCastException is
            // caught here and the status is Unknown.
            try
            {
                var state = await ((IInitializationNotificationSupport)this.RequestHandler).GetCurrentInitializationStateAsync();

                return state == InitializationState.Initialized ? IExecutor.ExecutorStatus.Available : IExecutor.ExecutorStatus.Unavailable;
            }
            catch (Exception ex)
            {
                this._log?.Error(ex, $"{nameof(GetStatusAsync)}: An exception occurred while executing GetCurrentInitializationStateAsync()");
                return IExecutor.ExecutorStatus.Unknown;
            }
        }

        try
        {
            var condition = await requestHandler.CurrentConditionAsync()
                                     .ConfigureAwait(false);

            // A running plugin still needs an Initialized state to count as Available, and an
            // error condition is Unavailable. Any other condition, null included, falls through to
            // Unknown.
            switch (condition)
            {
                case PluginRunningCondition x:
                    return GetAnalyticsState();

                case PluginErrorCondition x:
                    return IExecutor.ExecutorStatus.Unavailable;
            }

            return IExecutor.ExecutorStatus.Unknown;
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException from the condition query counts as Unavailable, and any
            // other exception counts as Unknown.
            this._log?.Warning($"{nameof(GetStatusAsync)} is currently unavailable: {ex.Message}");
            return IExecutor.ExecutorStatus.Unavailable;
        }
        catch (Exception ex)
        {
            this._log?.Warning($"{nameof(GetStatusAsync)}: An exception occurred: {ex.Message}");
            return IExecutor.ExecutorStatus.Unknown;
        }
    }

    /// <inheritdoc />
    public async Task<bool> IsAvailableAsync()
        => await GetStatusAsync()
                 .ConfigureAwait(false) == IExecutor.ExecutorStatus.Available;

    /// <inheritdoc />
    Task<IExecutor.ExecutorStatus> IExecutor.GetStatusAsync()
        => GetStatusAsync();

    /// <inheritdoc />
    Task IExecutor.InitializeAsync(CancellationToken ct)
        => Task.FromResult(false);

    /// <inheritdoc />
    Task IExecutor.InitializeAsync(TimeSpan timeout, CancellationToken ct)
        => Task.FromResult(false);

    /// <inheritdoc />
    Task<bool> IExecutor.UninitializeAsync(CancellationToken ct)
        => Task.FromResult(false);

    /// <inheritdoc />
    Task<bool> IExecutor.UninitializeAsync(TimeSpan timeout, CancellationToken ct)
        => Task.FromResult(false);
}
