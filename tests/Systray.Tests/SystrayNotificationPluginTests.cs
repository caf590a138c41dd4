using System.Globalization;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.Systray.NotificationPlugin;
using ThickClient.Tests;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

namespace Systray.Tests
{
    /// <summary>
    /// 059's plugin as the console announces the notification service. Its state machine leaves Start only where
    /// SystemEvents exists (Windows), so this checks what the condition check itself reports.
    /// </summary>
    public class SystrayNotificationPluginTests
    {
        [Fact]
        public void AFailingConditionQueryOfTheFoundServiceIsLoggedAsAnError()
        {
            var console = new FakeConsole();
            var parameters = new Parameters(console);
            _ = new SystrayNotificationPlugin(console, new InlineDispatcher(), parameters);

            console.Start(new ThrowingService());

            Assert.True(parameters.Log.Failed.Wait(10000));
            Assert.Equal("condition query failed", parameters.Log.Exception.Message);
        }

        /// <summary>The notification service whose condition query fails.</summary>
        private sealed class ThrowingService : INotificationSystray, IFrameworkPluginConditionNotification
        {
            public event EventHandler<NewNotificationOperationEventArgs> NewNotificationOperation { add { } remove { } }
            public event EventHandler PluginConditionChangeHandler { add { } remove { } }
            public Task<PluginCondition> CurrentConditionAsync() => throw new InvalidOperationException("condition query failed");
            public Task<INotificationOperation> GetNextNotificationOperationAsync(CultureInfo cultureInfo, CancellationToken cancellationToken) => Task.FromResult<INotificationOperation>(null);
            public Task NotificationActivatedAsync(UserAction userAction, CancellationToken cancellationToken) => Task.CompletedTask;
            public Task NotificationOperationAcknowledgedAsync(OperationResult operationResult, CancellationToken cancellationToken) => Task.CompletedTask;
        }

        private sealed class Parameters : ISystrayNotificationPluginParameters
        {
            public Parameters(IConsole console) => Console = console;
            public IConsole Console { get; }
            public ErrorLog Log { get; } = new();
            ILog ISystrayNotificationPluginParameters.Log => Log;
            public IDispatcherWrapper DispatcherWrapper { get; } = new InlineDispatcher();
            public CancellationTokenSource StartupCancellationTokenSource { get; } = new();
            public ICustomNotificationPluginContainer CustomNotificationPluginContainer => null;
            public ICustomPopupPluginContainer CustomPopupPluginContainer => null;
        }

        /// <summary>Keeps the first error logged with an exception.</summary>
        private sealed class ErrorLog : ILog
        {
            public ManualResetEventSlim Failed { get; } = new();
            public Exception Exception { get; private set; }
            public void Trace(string message) { }
            public void Trace(Exception exception, string message = null) { }
            public void Debug(string message) { }
            public void Debug(Exception exception, string message = null) { }
            public void Info(string message) { }
            public void Info(Exception exception, string message = null) { }
            public void Warning(string message) { }
            public void Warning(Exception exception, string message = null) { }
            public void Error(string message) { }
            public void Error(string message, Exception exception) => Error(exception, message);

            public void Error(Exception exception, string message = null)
            {
                if (!Failed.IsSet)
                {
                    Exception = exception;
                    Failed.Set();
                }
            }
        }
    }
}
