/*
 * View model for the service loading screen, which waits for either readiness or a timeout. The
 * constructor starts a one-shot timer at once, so the timeout is counted from creation, not from
 * when the view loads. OnLoaded subscribes to the Ready event of the SubAgentStatusCheckHelper
 * taken from Ioc.Default. If Ready fires first, the timer is stopped and the home page is shown on
 * the UI thread. If the timer fires first, IsLoading becomes false and Description switches from
 * empty to the error text. Both handlers use a non-blocking lock on _syncObj, so while one handler
 * holds it, the other only logs a warning.
 */
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Torritix.UUE.CommonPlugins.ServiceLoadingPlugin.Interfaces;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.CoreCommon.UnifiedAgent;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.UICommon.Helpers;
using Microsoft;
namespace Torritix.UUE.CommonPlugins.ServiceLoadingPlugin.ViewModels
{
    public class ServiceLoadingViewModel : ObservableRecipient, IServiceLoadingViewModel
    {
        private readonly IShowPluginManager _showPluginManager;
        private readonly ILog _log;
        private readonly object _syncObj = new();
        /// <summary>
        /// Starts as true, so Description stays empty while the screen waits.
        /// </summary>
        private bool _isLoading = true;
        private Torritix.UUE.CoreCommon.Utilities.SubAgentStatusCheckHelper? _subAgentStatusCheckSvc;
        private System.Timers.Timer? timer;

        public ServiceLoadingViewModel(IShowPluginManager showPluginManager, ILog log)
        {
            Requires.NotNull(showPluginManager, nameof(showPluginManager));
            Requires.NotNull(log, nameof(log));

            _showPluginManager = showPluginManager;
            _log = log;
            InitializeTimer();
            StartWaiting();
        }

        public bool IsLoading
        {
            get => _isLoading;
            [ExcludeFromCodeCoverage]
            private set
            {
                SetProperty(ref _isLoading, value);
                // Description is computed from IsLoading, so a change notification for it is
                // raised here to make bound views re-read it.
                OnPropertyChanged(nameof(Description));
            }
        }

        public string Description
        {
            get
            {
                string appName = ApplicationData.GetApplicationName();
                // While loading, this returns an empty string. Once loading has stopped, the
                // localized error description is formatted with the application's name.
                return IsLoading ? string.Empty : string.Format(Languages.Resources.TakeoverErrorScreen_Description, appName);
            }
        }

        [ExcludeFromCodeCoverage]
        public ColorThemeType? CurrentTheme => ApplicationHelper.GetCurrentTheme();       

        [ExcludeFromCodeCoverage]
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope((DependencyObject)e.OriginalSource),null);
            Keyboard.ClearFocus();
            // Resolved from Ioc.Default, not from the plugin's own container that created this
            // view model.
            _subAgentStatusCheckSvc = Ioc.Default.GetService<SubAgentStatusCheckHelper>();
            if (_subAgentStatusCheckSvc != null)
            {
                // Removing the handler before adding it means repeated OnLoaded calls leave
                // exactly one subscription.
                _subAgentStatusCheckSvc.Ready -= SubAgentStatusCheckSvc_Ready;
                _subAgentStatusCheckSvc.Ready += SubAgentStatusCheckSvc_Ready;
            }
            else
            {
                // Without the helper, readiness can never be signaled, so the error description is
                // shown immediately.
                IsLoading = false;
                _log.Error("ServiceLoadingCheckSvc is not available.");
            }
        }

        [ExcludeFromCodeCoverage]
        public void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        [ExcludeFromCodeCoverage]
        private void InitializeTimer()
        {
            timer = new();
            timer.Interval = ServiceAgentConstants.InitializationTimeout.TotalMilliseconds;
            timer.Elapsed += Timer_Elapsed;
            // AutoReset false makes Elapsed fire at most once per start.
            timer.AutoReset = false;
        }

        [ExcludeFromCodeCoverage]
        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // TryEnter returns at once instead of waiting, so the timeout work is skipped if the
            // ready handler holds the lock at that moment.
            if (Monitor.TryEnter(_syncObj))
            {
                _log.Info("Timer_Elapsed: Enters timeout procedure.");
                StopWaiting();
                IsLoading = false;
                Monitor.Exit(_syncObj);
                _log.Info("Timer_Elapsed: Exits timeout procedure.");
            }
            else
            {
                _log.Warning("Timer_Elapsed: Cannot enter timeout procedure.");
            }
        }

        private void StartWaiting()
        {
            // The null check covers a missing timer, but the constructor always calls
            // InitializeTimer first.
            timer?.Start();
        }

        [ExcludeFromCodeCoverage]
        private void StopWaiting()
        {
            if (timer == null)
                return;
            timer.Stop();
            // The field keeps pointing to the disposed timer afterwards.
            timer.Dispose();
        }
       
        [ExcludeFromCodeCoverage]
        private void SubAgentStatusCheckSvc_Ready(object? sender, EventArgs e)
        {
            // Unsubscribing first makes this handler run at most once per subscription. The
            // null-forgiving operator relies on OnLoaded having set the helper.
            _subAgentStatusCheckSvc!.Ready -= SubAgentStatusCheckSvc_Ready;
            if (Monitor.TryEnter(_syncObj))
            {
                _log.Info("SubAgentStatusCheckSvc_Ready: Enters ready procedure.");
                StopWaiting();               
                // Invoke blocks until ShowHomePage finishes on the UI thread, and the lock stays
                // held for that whole time.
                Application.Current.Dispatcher.Invoke(() => _showPluginManager.ShowHomePage());
                Monitor.Exit(_syncObj);
                _log.Info("SubAgentStatusCheckSvc_Ready: Exits ready procedure.");
            }
            else
            {
                _log.Warning("SubAgentStatusCheckSvc_Ready: Cannot enter ready procedure.");
            }
        }
    }
}
