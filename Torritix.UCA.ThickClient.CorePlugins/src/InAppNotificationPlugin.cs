using System;
using System.Threading.Tasks;
using System.Windows;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using BELVEDOR.ThickClient.Interfaces;

namespace BELVEDOR.ThickClient.CorePlugins
{
    [Plugin(PluginId, PluginName, Version = PluginVersion, Category = Category.demo)]
    [Descriptor(Description = TileDetailText)]
    [Publisher(Name = "In-App Notification", Support = "Contact DCF Team")]
    public class InAppNotificationPlugin : IInAppNotificationPlugin, IDisposable
    {
        #region Constants

        private const string PluginId = "{AC678543-B4E8-4445-887B-2332966E40AA}";
        private const string PluginName = "In-App Notification plugin";
        private const string PluginVersion = "1.0";
        private const string TileDetailText = "In-App Notification plugin";
        private const string LogIdentifier = "INAPPNOTIFICATION";

        #endregion

        #region Static and Instance Variables

        // Manages logging for the plugin, providing trace and debugging outputs.
        private readonly ILog _log;

        // Represents the view for the notification, encapsulating its rendering logic.
        private readonly INotificationView _notificationView;

        // Timer to ensure the notification closes after the specified duration.
        private readonly IDispatcherTimerWrapper _closeTimer;

        // A callback triggered when the notification is closed with the reason.
        private InAppNotificationClosed _notificationClosedCallback;

        // Tracks whether the plugin has been disposed to prevent multiple disposals.
        private bool _disposed;

        // Indicates whether the notification is currently visible to the user.
        private bool _isOpen;

        #endregion

        #region Constructors

        // This constructor will be used for testing purposes.
        // Internal constructor exposed to tests
        internal InAppNotificationPlugin(
            IConsole console,
            IDispatcherWrapper dispatcherWrapper,
            IDispatcherTimerWrapper timer,
            INotificationView notificationView)
        {
            // The test constructor does not null-check console or timer. A null console fails
            // here, and a null timer fails on the next line.
            _log = console.CreateLog(LogIdentifier);
            _log.Info("InAppNotificationPlugin - Constructed");

            // Set up the timer
            _closeTimer = timer;
            _closeTimer.Elapsed += CloseTimer_Tick;

            // Set up the view
            _notificationView = notificationView ?? throw new ArgumentNullException(nameof(notificationView));

            _notificationView.ResourceLoadError += (sender, ex) =>
            {
                _log.Error(ex, "Error loading resources");
            };

            // A click after disposal reaches CloseWithReason and throws ObjectDisposedException,
            // because these view handlers are never detached.
            _notificationView.CloseButtonClicked += (sender, e) =>
            {
                CloseWithReason(InAppNotificationCloseReason.UserClosed);
            };
        }

        //This constructor will be called in production
        public InAppNotificationPlugin
        (
            IWindowLayout windowLayout,
            IConsole console,
            IDispatcherWrapper dispatcherWrapper,
            IDispatcherTimerWrapper timer
        )
            : this
            (
                console,
                dispatcherWrapper,
                timer,
                new NotificationView(windowLayout)
            )
        {
        }

        #endregion

        #region Properties

        public bool IsOpen => _isOpen;

        #endregion

        #region IInAppNotificationPlugin API's

        /// <summary>
        /// Opens the notification asynchronously with the specified content and configuration.
        /// </summary>
        /// <param name="content">The FrameworkElement to be displayed in the notification.<see cref="FrameworkElement"/></param>
        /// <param name="function">Callback invoked when the notification is closed.<see cref="InAppNotificationClosed"/></param>
        /// <param name="duration">Duration (in seconds) before the notification automatically closes. Default is 10 seconds.</param>
        /// <returns>
        /// Returns a task that completes with true if successfully opened, otherwise false.<see cref="Task"/>
        /// </returns>
        /// <exception cref="ObjectDisposedException">Thrown if the plugin instance has been disposed. <see cref="ObjectDisposedException"/></exception>
        public Task<bool> OpenAsync(
            FrameworkElement content,
            InAppNotificationClosed function,
            int duration = 10)
        {
            _log.Info($"Attempting to open notification with duration: {duration} seconds.");

            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(InAppNotificationPlugin));
            }

            // A second open is refused rather than replacing the content. The first notification's
            // callback and timer are kept.
            if (IsOpen)
            {
                _log.Warning("Notification is already open.");
                return Task.FromResult(false);
            }

            // Set the callback
            _notificationClosedCallback = function;

            // Set notification content.
            _notificationView.SetContent(content);

            // Position and display the notification.
            _notificationView.UpdatePosition();
            _notificationView.Show();

            // Set before the timer starts, so a tick always finds the notification open.
            _isOpen = true;

            // Start the DispatcherTimer
            _closeTimer.Start(TimeSpan.FromSeconds(duration));

            _log.Info("Notification opened successfully.");

            return Task.FromResult(true);
        }

        // Method triggered on each tick of the close timer.
        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // Stop the dispatcher timer as it's no longer needed.
            _closeTimer.Stop();

            // Close the notification view.
            // Execute the callback with the close reason as timeout
            CloseWithReason(InAppNotificationCloseReason.Timeout);
        }

        /// <summary>
        /// Asynchronously closes the notification dialog.
        /// </summary>
        /// <returns>
        /// A task that returns true if the notification was successfully closed, otherwise false.
        /// </returns>
        public Task<bool> CloseAsync()
        {
            // Call the synchronous method and return its result wrapped in a task
            return Task.FromResult(CloseWithReason(InAppNotificationCloseReason.ProgrammaticClose));
        }

        /// <summary>
        /// Closes the notification dialog and triggers the registered callback function with a reason.
        /// </summary>
        /// <param name="reason">The reason why the notification is being closed.<see cref="InAppNotificationCloseReason"/></param>
        /// <para>
        /// Throws an exception if the plugin has been disposed.<see cref="ObjectDisposedException"/>
        /// </para>
        public bool CloseWithReason(InAppNotificationCloseReason reason)
        {
            _log.Info($"Attempting to close notification with reason: {reason}.");

            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(InAppNotificationPlugin));
            }

            // A repeated close, such as a timeout after a user close, returns false and does not
            // call the callback a second time.
            if (!IsOpen)
            {
                _log.Warning("Notification is not currently open.");
                return false;
            }

            // Close the notification view
            _notificationView.Hide();
            // Cleared before the callback runs, so the callback can open a new notification.
            _isOpen = false;

            _closeTimer?.Stop();

            // Execute the callback with the close reason
            _notificationClosedCallback?.Invoke(reason);

            return true;
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Perform cleanup operations to release any resources used by the plugin.
        /// This method implements the IDisposable pattern to ensure that resources are properly released,
        /// preventing potential memory leaks or resource exhaustion.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this class and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// True if the method is called by the Dispose method to release both managed and unmanaged resources.
        /// False if the method is called by the finalizer to release only unmanaged resources.
        /// </param>
        /// <remarks>
        /// Provides a structured and safe way to release resources held by the class instance,
        /// reducing the chance of resource leaks or excessive resource usage.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _log.Info("Disposing InAppNotificationPlugin.");

                // Disposing while the notification is open does not call the callback.
                _notificationView.Dispose();

                if (_closeTimer != null)
                {
                    // Stop the dispatcher timer as it's no longer needed.
                    _closeTimer.Stop();
                    // Detached so a late tick cannot call into a disposed instance.
                    _closeTimer.Elapsed -= CloseTimer_Tick;
                }
            }

            // Indicate that the resource has been disposed
            _disposed = true;
        }
        #endregion
    }
}
