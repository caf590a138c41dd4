using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;

namespace BELVEDOR.Systray.NotificationPlugin
{
    /// <summary>
    /// Keeps track of and exposes parameters which Plugins may use while operating.
    /// </summary>
    internal class SystrayNotificationPluginParameters : ISystrayNotificationPluginParameters
    {
        // For logger file name
        private const string LogId = "SyNotifP";

        /// <summary>
        /// These are set once in the constructor and shared by every plugin that receives this
        /// parameters object.
        /// </summary>
        public IConsole Console { get; }
        public ILog Log { get; }
        public IDispatcherWrapper DispatcherWrapper { get; }

        public ICustomNotificationPluginContainer CustomNotificationPluginContainer { get; }

        public ICustomPopupPluginContainer CustomPopupPluginContainer { get; }

        // Cancellation token source used when the framework is told to cancel pending tasks
        public CancellationTokenSource StartupCancellationTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// Initializes a new instance of the SystrayNotificationPluginParameters class,
        /// creating the log and the custom notification and popup plugin containers
        /// </summary>
        /// <param name="console">console instance</param>
        /// <param name="dispatcherWrapper">dispatcher wrapper instance</param>
        public SystrayNotificationPluginParameters(IConsole console, IDispatcherWrapper dispatcherWrapper)
        {
            Console = console;
            // The log is created from the console before the containers, because both containers
            // are built with it.
            Log = console.CreateLog(LogId);
            DispatcherWrapper = dispatcherWrapper;

            CustomNotificationPluginContainer = new CustomNotificationPluginContainer(console, Log);

            // Both containers are created eagerly here, so every consumer of these parameters
            // shares the same plugin instances.
            CustomPopupPluginContainer = new Systray.PopupPlugin.CustomPopupPluginContainer(console, Log);
        }
    }
}
