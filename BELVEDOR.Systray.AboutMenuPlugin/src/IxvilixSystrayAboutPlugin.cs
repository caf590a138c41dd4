/*
 * Adds an About entry to the system tray menu once a notification protocol plugin reports a
 * running condition, and opens the About page through a protocol launch when that entry is
 * clicked. The constructor subscribes to the plugin manager's PluginsStarted event. Each start
 * event looks up the protocol plugin. The first time that plugin also exposes condition
 * notifications, the class subscribes to its condition changes and checks its current condition at
 * once. A shared lock and the _isMenuItemAdded flag keep the entry from being added more than
 * once. Dispose removes both event subscriptions.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.NET.Common;
using BELVEDOR.Resources;
using BELVEDOR.Systray.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BELVEDOR.Systray.AboutMenuPlugin
{
    /// <summary>
    /// About Menu item plugin
    /// </summary>
    [Plugin(PluginId, "About Menu item plugin", Version = "1.0", Category = Category.Other)]
    [Descriptor("Plugin for About menu item in Systray")]
    [Publisher(Name = "IXVILIX About Menu item Plugin", Support = "Contact IXVILIX Team")]

    public class IxvilixSystrayAboutPlugin : ISystrayPlugin, IDisposable
    {
        /// <summary>
        /// constant for About PluginId
        /// </summary>
        private const string PluginId = "{8092cc90-dcf0-4889-b172-c70f9c263cbc}";

        /// <summary>
        /// readonly systrayconsole field - System tray console
        /// </summary>
        private readonly ISystrayConsole _sysTrayConsole;
        /// <summary>
        /// log - Logger Instance
        /// </summary>
        private readonly ILog _log;
        // Field to store the IPluginManager instance
        private readonly IPluginManager _pluginManager;
        // Field to store the protocol manager plugin instance
        private INotificationProtocolURI? _notificationProtocolURI;
        // Field to indicate protocol plugin condition state
        private bool _protocolPluginConditionRegistered = false;
        //Field to observe protocol plugin condition changes
        IFrameworkPluginConditionNotification? _protocolPluginCondition;
        /// <summary>
        /// Parameterized constructor for  IxvilixSystrayAboutPlugin
        /// </summary>
        /// <param name="systrayConsole">system tray console passed by DCF </param>
        /// <param name="logFactory">log factory to create the logger</param>
        /// <param name="pluginManager">pluginManager to manage plugins</param>
        public IxvilixSystrayAboutPlugin(ISystrayConsole systrayConsole, ILogFactory logFactory, IPluginManager pluginManager)
        {
            Requires.NotNull(systrayConsole, nameof(systrayConsole));
            Requires.NotNull(logFactory, nameof(logFactory));
            Requires.NotNull(pluginManager, nameof(pluginManager));

            _log = logFactory.CreateLogger("SysAbout", typeof(IxvilixSystrayAboutPlugin));
            _sysTrayConsole = systrayConsole;
            _pluginManager = pluginManager;           
            // The subscription stays for the object's lifetime, so every later PluginsStarted
            // event re-runs the lookup until Dispose detaches the handler.
            _pluginManager.PluginsStarted += OnPluginsStarted;
        }

        #region IDisposable Support
        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call skips the unsubscribe steps.
        /// </summary>
        private bool _disposedValue = false;

        // Object used for locking
        private readonly object _lockObj = new object();
        // Field to indicate if MenuItem is added
        private bool _isMenuItemAdded = false;

        /// <summary>
        /// With disposing true, both event handlers are detached; the class holds no other
        /// resources, so with false only the disposed flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_pluginManager != null)
                    {
                        _pluginManager.PluginsStarted -= OnPluginsStarted;
                    }
                    if (_protocolPluginCondition != null)
                    {
                        // This is non-null only if registration found the condition interface, so
                        // a plugin that never exposed it needs no unsubscribe.
                        _protocolPluginCondition.PluginConditionChangeHandler -= this.ProtocolPlugin_ConditionChangeHandler;
                    }
                }
                _disposedValue = true;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Method to add "Open About Page" item in the systray
        /// </summary>
        private void AddAboutMenuItem()
        {
            _log.Info($"{nameof(AddAboutMenuItem)} - started");
            // Runs only inside the lock in ResolveProtocolUriStateChange, after _isMenuItemAdded
            // was seen as false. Setting the flag right after the add is what blocks a second
            // entry when later condition events arrive.
            _sysTrayConsole?.AddTrayMenuItem(Resources.Resources.OPEN_SYTANIX_THICKCLIENT_ABOUT, ConsoleTrayMenuSection.PluginSection, OnOpenAboutMenuItemClick);
            _isMenuItemAdded = true;
            _log.Info($"{nameof(AddAboutMenuItem)} - added");
        }

        /// <summary>
        /// OnPluginsStarted method
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnPluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            _log.Info($"{nameof(OnPluginsStarted)} started");
            // A null argument, a null ChangedPlugins or an empty ChangedPlugins ends the handler.
            // The contents of ChangedPlugins are never inspected, so any non-empty set triggers
            // the lookup.
            if (e == null)
            {
                return;
            }

            if (e.ChangedPlugins == null)
            {
                return;
            }
         
            if (!e.ChangedPlugins.Any()) { return; }
            // The field is overwritten on every qualifying event, including with null when the
            // plugin is absent; the click path reads this same field.
            _notificationProtocolURI = GetProtocolPlugin();
            if (_notificationProtocolURI == null)
            {
                return;
            }
            // Safe to call on every event: once the flag is set, later calls only take and release
            // the lock.
            RegisterProtocolPluginStateChange();
            _log.Trace($"{nameof(OnPluginsStarted)} exited");

        }

        /// <summary>
        /// RegisterProtocolPluginStateChange - registers to plugin condition state change
        /// </summary>
        private void RegisterProtocolPluginStateChange()
        {
            lock (_lockObj)
            {
                _log.Trace($"{nameof(RegisterProtocolPluginStateChange)} inside lock");
                if (!_protocolPluginConditionRegistered)
                {
                    // If the plugin lacks the condition interface, the method returns before
                    // setting the flag, so the next PluginsStarted event tries again.
                    _protocolPluginCondition = _notificationProtocolURI as IFrameworkPluginConditionNotification;
                    if (_protocolPluginCondition == null)
                    {
                        return;
                    }
                    _protocolPluginCondition.PluginConditionChangeHandler += this.ProtocolPlugin_ConditionChangeHandler;
                    // Checking the current condition here means a plugin that is already running
                    // is detected without waiting for a change event. The method is async void and
                    // returns at its first await, so the flag is set while the check may still be
                    // pending. Monitor locks are reentrant, so a synchronous completion on this
                    // thread does not deadlock.
                    ResolveProtocolUriStateChange();
                    _protocolPluginConditionRegistered = true;
                }
            }

        }
        /// <summary>
        /// ProtocolPlugin_ConditionChangeHandler executes when the protocol plugin condition changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProtocolPlugin_ConditionChangeHandler(object? sender, EventArgs e)
        {
            try
            {
                // ResolveProtocolUriStateChange catches its own errors. This catch covers only
                // what is thrown before that method first yields.
                ResolveProtocolUriStateChange();
            }
            catch (Exception ex)
            {
                var msg = $"ProtocolPlugin_ConditionChangeHandler failed: {ex.Message}";
                _log?.Error(ex, msg);
            }
        }

        /// <summary>
        /// ResolveProtocolUriStateChange - Resolve INotificationProtocolURI plugin state changes asynchronously
        /// </summary>
        private async void ResolveProtocolUriStateChange()
        {
            try
            {
                if (_notificationProtocolURI == null)
                {
                    return;
                }

                // The condition is awaited before the lock is taken, because a lock statement
                // cannot contain an await.
                var condition = await (_notificationProtocolURI as IFrameworkPluginConditionNotification)!.CurrentConditionAsync();
                if (condition == null)
                {
                    return;
                }

                lock (_lockObj)
                {
                    _log.Trace($"{nameof(ResolveProtocolUriStateChange)} inside lock");
                    // Only PluginRunningCondition adds the entry. Any other condition leaves the
                    // menu as it is, and nothing here removes an entry once it is added.
                    if (condition is Torritix.Client.Framework.Common.PluginConditions.PluginRunningCondition &&
                             !_isMenuItemAdded)
                    {
                        _log.Trace($"{nameof(ResolveProtocolUriStateChange)} - {nameof(_notificationProtocolURI)} is {condition}");

                        AddAboutMenuItem();
                    }
                }
            }
            catch (Exception ex)
            {
                var msg = $"ResolveProtocolUriStateChange failed: {ex.Message}";
                _log?.Error(ex, msg);
            }
        }       

        /// <summary>
        /// method to get the protocol plugin instane
        /// </summary> 
        /// <returns>the plugin instance, or null when it is not loaded</returns>
        private INotificationProtocolURI? GetProtocolPlugin()
        {
            // The as-cast turns an object of another type into null, which the caller treats the
            // same as "not found".
            INotificationProtocolURI? resultPlugin = _pluginManager.FindPluginByType(typeof(INotificationProtocolURI), PluginResolution.IFramework) as INotificationProtocolURI;
            if (resultPlugin == null)
            {
                _log.Trace($"{nameof(GetProtocolPlugin)} failed: INotificationProtocolURI plugin not found");
                return null;
            }
            return resultPlugin;
        }

        private async Task<ProtocolInformation?> GetProtocolInformation()
        {
            ProtocolInformation? protocolInfo = null;
            // Get the protocol URI based on conditions
            if (_notificationProtocolURI != null)
            {
                // Find picks the first installed protocol whose DefaultApplicationName equals the
                // localized "ApplicationName" resource. If the localization manager or its
                // resource manager is missing, the comparison is made against null instead.
                protocolInfo = (await _notificationProtocolURI.GetInstalledProtocolURIs()).Find(p => p.DefaultApplicationName == LocalizationManager.Instance?.ResourceManager?.GetString("ApplicationName"));
            }
            return protocolInfo;
        }
        private async Task<string> BuildProtocolString()
        {
            ProtocolInformation? protocolInfo = await GetProtocolInformation();
            // An empty string comes back when no matching protocol exists; the click handler still
            // passes that empty string on to OpenThickClient.
            if (protocolInfo == null || _notificationProtocolURI == null)
            {
                return string.Empty;
            }

            // The protocol URI is built from the matched protocol and a fixed Guid wrapped in
            // ProtocolParameters.
            return await _notificationProtocolURI.BuildProtocolURI(new ProtocolParameters(Guid.Parse("{0368DF6B-3C30-49F7-B601-001044C3218D}")), protocolInfo);
        }

        // Handler for the About menu item click
        private async void OnOpenAboutMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var launchString = await BuildProtocolString();
                OpenThickClient(launchString);
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(OnOpenAboutMenuItemClick)} failed: {ex.Message}");
            }
        }

        /// <summary>
        /// launch the ThickClient with arguments
        /// </summary>
        /// <param name="arguments">arguments to pass to ThickClient</param>
        private void OpenThickClient(string arguments)
        {
            try
            {
                _log.Trace($"{nameof(OnOpenAboutMenuItemClick)} - launch string - " + arguments + " to open thick client console");
                _log.Info($"{nameof(OnOpenAboutMenuItemClick)} - launching ThickClient to show About page");
                // A new builder is created on every click, and the launch string is passed through
                // unchanged.
                ProtocolLaunchBuilder protocolLaunchBuilder = new ProtocolLaunchBuilder();
                protocolLaunchBuilder.LaunchApplicationAsync(arguments);
                _log.Info($"{nameof(OnOpenAboutMenuItemClick)} - launched ThickClient with About page");
            }
            catch (ArgumentNullException anx)
            {
                // This catch separates a null-argument failure, reported as a parameter problem,
                // from other launch errors, which are logged with their message.
                _log.Error(anx, $"{nameof(OnOpenAboutMenuItemClick)} - Please make sure to pass correct parameters.");
            }
            catch (Exception ex)
            {
                _log.Error(ex, "exception starting user process - " + ex.Message);
            }
        }

        #endregion

    }
}
