/*
 * Base for a tray application. The constructor checks the resource manager, publishes it through
 * LocalizationManager.Instance, where SystrayConsole later reads the application name and icon,
 * and creates a session-local named mutex from the GUID. AppStartup hands ShowSystrayConsoleAsync
 * to a long-running task. That task builds the form builder, applies the app theme, lets the
 * derived class supply the main window, loads the client theme and, once the form application's
 * Run returns, adds the tray icon and menu. OnExit, and MainWindow_Closed after a session ending,
 * both route to Cleanup, and a flag makes it release resources only once.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Microsoft;
using BELVEDOR.BaseClientCore;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.SystrayCore
{
    public abstract class IxvilixSystrayCore : IxvilixBaseClientCore
    {
        /// <summary>
        /// Set by the Mutex constructor: true only if this call created the named mutex rather than
        /// opening an existing one.
        /// </summary>
        private readonly bool _bFirstInstance;
        private readonly Mutex _instanceMutex;
        private readonly string _applicationName;
        private readonly IThickClientDetails _thickClientDetails;
        private IFormApplication _formApplication;
        private IFormBuilderBase _formBuilder;
        /// <summary>
        /// Implemented by derived classes and called on the form application's dispatcher thread
        /// with the startup command-line arguments; its result becomes the StartupForm.
        /// </summary>
        protected abstract Window GetMainWindow(IFormBuilderBase formBuilder, string[] args);
        private bool _cleanupOnExit = true;
        private bool _disposeResources = true;

        protected IxvilixSystrayCore(System.Resources.ResourceManager resourceManager, Guid systrayUniqueGuid, IThickClientDetails thickClientDetails = null)
            : base(systrayUniqueGuid)
        {
            Requires.NotNull(resourceManager, nameof(resourceManager));
            Requires.NotEmpty(systrayUniqueGuid, nameof(systrayUniqueGuid));

            _applicationName = resourceManager.GetString("ApplicationName");

            if (string.IsNullOrWhiteSpace(_applicationName))
            {
                throw new ArgumentException("ApplicationName key is missing in resourceManager or its value is null or whitespace");
            }

            // This instance is shared across the process, so it must be set before SystrayConsole
            // or UpdateNotifyIcon read strings and the SystrayIcon object from it.
            LocalizationManager.Instance = new LocalizationManager
            {
                ResourceManager = resourceManager
            };

            _thickClientDetails = thickClientDetails;
            // The "Local\" prefix scopes the name to the current Windows session, so instances in
            // other sessions do not share the mutex; ownership is not requested.
            _instanceMutex = new Mutex(false, "Local\\{" + systrayUniqueGuid + "}", out _bFirstInstance);
        }

        protected virtual void AppStartup(object sender, StartupEventArgs e)
        {
            var config = GetConsoleConfig();

            // StartNew with an async lambda returns a task that wraps the inner task, and neither
            // is awaited, so AppStartup returns at once. A failure is written to the event log
            // with the window title and then rethrown on the inner task.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await ShowSystrayConsoleAsync(e, config);
                }
                catch (Exception exception)
                {
                    EventLogHelper.WriteEventLog($@"Unhandled exception in {string.Format(BELVEDOR.Resources.Resources.SYTANIX_APP_SYSTRAY_WINDOW, _applicationName)} - {exception}", EventLogEntryType.Error);
                    throw;
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        /// Adds the icon, the open-console item and the click action in that order; with no form
        /// builder or no ISystrayConsole subsystem it writes an error to the event log and returns.
        /// </summary>
        protected virtual void SetupSystrayIcon()
        {
            var systrayConsole = _formBuilder?.GetSubsystem<ISystrayConsole>();

            if (systrayConsole == null)
            {
                EventLogHelper.WriteEventLog(string.Format(BELVEDOR.Resources.Resources.SYTANIX_APP_SYSTRAY_WINDOW, _applicationName) + " - systrayConsole was null", EventLogEntryType.Error);
                return;
            }

            systrayConsole.AddSystrayIcon();
            systrayConsole.AddOpenConsoleMenuItem();
            systrayConsole.AddShowThickClientOnDoubleClick();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Cleanup();
            base.OnExit(e);
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            // From here on MainWindow_Closed also runs Cleanup; the _disposeResources flag keeps a
            // later OnExit call from repeating it.
            _cleanupOnExit = false;
            base.OnSessionEnding(e);
        }

        private async Task ShowSystrayConsoleAsync(StartupEventArgs e, IConsoleConfig config)
        {
            _formBuilder = CreateFormBuilder(config);
            
            var resourceManager = base.LoadResources();
            var resourceManagerSubsystem = (ResourceManagerSubsystem)_formBuilder.GetSubsystem<IResourceManagerSubsystem>();
            resourceManager.UseAppTheme().StageAndCommitResources();
            resourceManagerSubsystem.ResourceManager = resourceManager;
            resourceManagerSubsystem.AppThemeOnContentOnly = true;

            _formApplication = _formBuilder.StartFormApplication();
            // Invoke runs synchronously on the application's dispatcher, so StartupForm is set
            // before the theme load and Run below.
            _formApplication.Dispatcher.Invoke(new Action(() =>
            {
                var window = GetMainWindow(_formBuilder, e.Args);
                _formApplication.StartupForm = window;
            }));

            var productRegKey = config.HkcuRegistryPath;
            var clientTheme = _formBuilder.GetSubsystem<IClientTheme>();
            if (clientTheme == null)
            {
                var thickClientRegKey = _thickClientDetails?.ThickClientProductRegKey;
                // The logged path prefers the thick client's registry key and falls back to the
                // config's HKCU path when that key is null or blank.
                var regKey = string.IsNullOrWhiteSpace(thickClientRegKey) ? productRegKey : thickClientRegKey;
                EventLogHelper.WriteEventLog(
                    $@"{string.Format(BELVEDOR.Resources.Resources.SYTANIX_APP_SYSTRAY_WINDOW, _applicationName)}, Registry path: {regKey} - Failed to get an instance of IClientTheme",
                    EventLogEntryType.Error);
            }
            else
            {
                clientTheme.Load();
            }

            _formApplication.Run();
            SetupSystrayIcon();
            
        }
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            if (!_cleanupOnExit)
            {
                Cleanup();
            }            
        }

        

        /// <summary>
        /// Releases the base client resources, the instance mutex, the form application and the
        /// form builder, in that order. The flag is cleared only at the end, so an exception midway
        /// leaves it set and a later call starts again from the top.
        /// </summary>
        private void Cleanup()
        {
            if (!_disposeResources)
            {
                return;
            }
            base.Dispose();
            _instanceMutex?.Dispose();
            _formApplication?.Stop();
            _formBuilder?.Dispose();
            _disposeResources = false;
        }
    }

}
