/*
 * Exposes user and system preference operations (get, set, delete, exists) by forwarding each call
 * to an IPreferenceUnelevated plugin, which it looks up through the console's plugin manager on
 * first use and caches. User-scoped calls pass the current Windows user's SID, and preference
 * values travel as JSON strings: serialized on set and deserialized into the caller's type on get.
 * Each operation validates its arguments before its try block, then logs any later failure and
 * rethrows it wrapped in an operation-specific exception. The plugin's condition starts as an
 * error and follows the delegate's condition once a PluginsStarted event includes it; Dispose
 * detaches both event subscriptions.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using BELVEDOR.ConsolePreferencesHelperPlugin.Interfaces;
using BELVEDOR.Manager.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using BELVEDOR.ThickClient.Interfaces;
using Torritix.Client.Framework.Helper;
using Torritix.Client.Framework.Interfaces;
using BELVEDOR.Systray.Interfaces;
using Microsoft;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Security;
using System.Linq;

namespace BELVEDOR.ConsolePreferencesHelperPlugin
{
    /// <summary>
    /// Console Preference Helper Plugin implementation
    /// </summary>
    [PluginAttribute("{8704fea1-f55c-4100-aea7-34ee21582397}", "SytaNix ConsolePreferencesHelper Plugin", PluginOrderGroupType.Tray, Version = PluginVersion)]
    [DescriptorAttribute(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PluginRequires(Id = "{9DD6DE48-F652-4D1F-8B0D-964C5978B089}", Version = PluginVersion, AllowDynamicResolving = true)]
    public class ConsolePreferenceHelperPlugin : IFrameworkPluginConditionNotification, IConsoleStartStopPlugin, IConsolePlugin, IFrameworkPlugin, IConsolePreferenceHelper, IThickClientPlugin, ISystrayPlugin, IDisposable
    {
        private const string PluginName = "SytaNix ConsolePreferencesHelper Plugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginId = "{8704fea1-f55c-4100-aea7-34ee21582397}";
        private const string PluginDescription = "SytaNix Console Preferences Helper Plugin";
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://torritix.com";
        private const string PublisherSupport = "Contact DCF Team.";
        /// <summary>
        /// Tag passed to console.CreateLog in the constructor, so every trace and error from this
        /// plugin carries it.
        /// </summary>
        private const string LogId = "CPrfsHlp";
        /// <summary>
        /// Backing field for PluginCondition; writes through the property raise
        /// PluginConditionChangeHandler, but direct writes to this field do not.
        /// </summary>
        private PluginCondition _pluginCondition;
        /// <summary>
        /// Cached delegate for all preference calls; once assigned it is never cleared, so
        /// ResolvePreferenceUnelevated queries the plugin manager only until a match is found.
        /// </summary>
        private IPreferenceUnelevated _preferenceUnelevated;
        /// <summary>
        /// Kept so Dispose can detach the condition-change handler from the same instance it was
        /// attached to.
        /// </summary>
        private IFrameworkPluginConditionNotification _preferencePluginCondition;
        private readonly IConsole _console;
        private readonly ILog _log;
        private bool _disposed;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="console">Instance of console.</param>
        public ConsolePreferenceHelperPlugin(IConsole console)
        {
            _console = console;
            _log = console.CreateLog(LogId);
            // register for plugins started event
            _console.PluginManager.PluginsStarted += PluginManager_PluginsStarted;
            // Assigned to the field directly, so no change event fires during construction; the
            // plugin reports an error until a delegate has been found and queried.
            _pluginCondition = new PluginErrorCondition();
        }

        /// <summary>
        /// Indicator of the condition of a plugin.
        /// </summary>
        private PluginCondition PluginCondition
        {
            get
            {
                return _pluginCondition;
            }
            set
            {
                _pluginCondition = value;
                // Raised on every assignment, even when the new condition equals the old one.
                PluginConditionChangeHandler?.Invoke(this, EventArgs.Empty);
            }
        }

        public void OnStartPlugin()
        {
            _log.Trace("OnStartPlugin: Console Preferences Helper Plugin start");
        }

        public void OnStopPlugin()
        {
            _log.Trace("OnStopPlugin: Console Preferences Helper Plugin stop");
        }

        #region IFrameworkPluginConditionNotification

        public event EventHandler PluginConditionChangeHandler;
        
        public Task<PluginCondition> CurrentConditionAsync()
        {            
            // Returns the cached condition without re-querying the delegate; it is refreshed only
            // by UpdatePluginConditionAsync.
            return Task.FromResult(PluginCondition);
        }

        #endregion

        #region IConsolePreferenceHelper interface

        public Task DeleteUserPreference(Guid preferenceId)
        {
            _log.Trace("Invoked DeleteUserPreference");
            
            ValidatePreferenceId(preferenceId);

            try
            {
                // May start the delegate plugin on first use (StartIfNeeded); a null result after
                // this means no plugin implementing the interface was found.
                ResolvePreferenceUnelevated();

                if (_preferenceUnelevated == null)
                {
                    throw new InvalidOperationException("IPreferenceUnelevated instance is null");
                }
                                
                // DeleteUserPreference
                string sid = GetWindowsUserSid();
                // The task is returned, not awaited, so only failures raised before it is returned
                // are wrapped below; a fault inside the returned task reaches the caller
                // unwrapped.
                return _preferenceUnelevated.DeleteUserPreferenceAsync(sid, preferenceId);
            }
            catch (Exception ex)
            {
                string message = "DeleteUserPreference failed with exception: " + ex.Message;
                _log.Error(ex, message);
                throw new DeleteConsolePreferenceHelperException(message, ex);
            }
        }

        public async Task<object> GetSystemPreference<T>(Guid preferenceId)
        {
            _log.Trace("Invoked GetSystemPreference");
            
            ValidatePreferenceId(preferenceId);

            try
            {
                ResolvePreferenceUnelevated();

                if (_preferenceUnelevated == null)
                {
                    throw new InvalidOperationException("IPreferenceUnelevated instance is null");
                }

                // Awaited here, so a failure inside the delegate's task is also caught and wrapped
                // in GetConsolePreferenceHelperException.
                string preferenceDataString = await _preferenceUnelevated.GetSystemPreferenceAsync(preferenceId);
                
                // A stored JSON literal null deserializes to null and is turned into
                // InvalidDataException below; for a value-type T the null check can never succeed,
                // so for example stored "0" with T=int yields 0.
                var preferenceData = JsonConvert.DeserializeObject<T>(preferenceDataString);
                if (preferenceData == null)
                {
                    throw new InvalidDataException("Deserialized User preference date is null");

                }

                // The typed value is returned boxed as object, so callers must cast it back to T.
                return preferenceData;                                
            }
            catch (Exception ex)
            {
                string message = "GetSystemPreference failed with exception: " + ex.Message;
                _log.Error(ex, message);
                throw new GetConsolePreferenceHelperException(message, ex);
            }
        }

        public async Task<object> GetUserPreference<T>(Guid preferenceId)
        {
            _log.Trace("Invoked GetUserPreference");

            ValidatePreferenceId(preferenceId);

            try
            {
                ResolvePreferenceUnelevated();

                if (_preferenceUnelevated == null)
                {
                    throw new InvalidOperationException("IPreferenceUnelevated instance is null");
                }

                // The SID keys the stored data, so the same preferenceId holds separate values for
                // each Windows user.
                string sid = GetWindowsUserSid();
                string preferenceDataString = await _preferenceUnelevated.GetUserPreferenceAsync(sid, preferenceId);
                
                var preferenceData = JsonConvert.DeserializeObject<T>(preferenceDataString);
                if (preferenceData == null)
                {
                    throw new InvalidDataException("Deserialized User preference date is null");

                }

                return preferenceData;                                
            }
            catch (Exception ex)
            {
                string message = "GetUserPreference failed with exception: " + ex.Message;
                _log.Error(ex, message);
                throw new GetConsolePreferenceHelperException(message, ex);
            }
        }

        public Task SetUserPreference(Guid preferenceId, object preferenceData)
        {
            _log.Trace("Invoked SetUserPreference");

            ValidatePreferenceId(preferenceId);
            // Null data is rejected before serialization with an exception that is not wrapped in
            // SetConsolePreferenceHelperException.
            ValidatePreferenceData(preferenceData);
            
            try
            {
                ResolvePreferenceUnelevated();

                if (_preferenceUnelevated == null)
                {
                    throw new InvalidOperationException("IPreferenceUnelevated instance is null");
                }

                // For example, an object with property A=1 is stored as the string {"A":1};
                // GetUserPreference reverses this with the caller's T.
                string preferenceDataString = JsonConvert.SerializeObject(preferenceData);
                string sid = GetWindowsUserSid();               
                return _preferenceUnelevated.SetUserPreferenceAsync(sid, preferenceId, preferenceDataString);
            }
            catch (Exception ex)
            {
                string message = "SetUserPreference failed with exception: " + ex.Message;
                _log.Error(ex, message);
                throw new SetConsolePreferenceHelperException(message, ex);
            }
        }

        public Task<bool> SystemPreferenceExist(Guid preferenceId)
        {
            _log.Trace("Invoked SystemPreferenceExist");
            
            ValidatePreferenceId(preferenceId);

            try
            {
                ResolvePreferenceUnelevated();

                if (_preferenceUnelevated == null)
                {
                    throw new InvalidOperationException("IPreferenceUnelevated instance is null");
                }

                // Returned without awaiting, so as with delete, only synchronous failures become
                // ConsolePreferenceHelperExistException.
                return _preferenceUnelevated.SystemPreferenceExistAsync(preferenceId);
            }
            catch (Exception ex)
            {
                string message = "SystemPreferenceExist failed with exception: " + ex.Message;
                _log.Error(ex, message);
                // Both existence checks share this exception type, unlike get, set and delete,
                // which each have their own.
                throw new ConsolePreferenceHelperExistException(message, ex);
            }
        }

        public Task<bool> UserPreferenceExist(Guid preferenceId)
        {
            _log.Trace("Invoked UserPreferenceExist");
            
            ValidatePreferenceId(preferenceId);

            try
            {
                ResolvePreferenceUnelevated();

                if (_preferenceUnelevated == null)
                {
                    throw new InvalidOperationException("IPreferenceUnelevated instance is null");
                }

                string sid = GetWindowsUserSid();
                return _preferenceUnelevated.UserPreferenceExistAsync(sid, preferenceId);
            }
            catch (Exception ex)
            {
                string message = "UserPreferenceExist failed with exception: " + ex.Message;
                _log.Error(ex, message);
                throw new ConsolePreferenceHelperExistException(message, ex);
            }
        }

        #endregion

        #region Plugin Conditions

        /// <summary>
        /// Handles the PluginsStarted event of the PluginManager control.
        /// This event will be triggered when certain plugins are started.
        ///</summary>
        ///<param name="sender">The source of the event.</param>
        ///<param name="pluginsStartedEventArgs">The <see cref="PluginsStartedEventArgs"/> instance containing the event data.</param>
        private async void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            _log.Trace("PluginManager_PluginsStarted Console Preference Helper Plugin event triggered");

            // Events with no changed plugins are ignored and leave the condition unchanged.
            if (pluginsStartedEventArgs?.ChangedPlugins == null || !pluginsStartedEventArgs.ChangedPlugins.Any())
            {
                return;
            }

            // Reacts only when the delegate's own type is among the newly started plugins; other
            // plugins starting do not affect this plugin's condition.
            var changedPreferenceUnelevateds = pluginsStartedEventArgs.ChangedPlugins.OfType<IPreferenceUnelevated>();
            if (!changedPreferenceUnelevateds.Any())
            {
                return;
            }

            // Usually resolves to the plugin just started; if the delegate was already cached, the
            // cached instance is kept.
            ResolvePreferenceUnelevated();

            // Registry to receive condition changes notification from Preference Unelevated.
            if (_preferenceUnelevated is IFrameworkPluginConditionNotification notificationPlugin)
            {
                // Stored so Dispose can remove the handler; the delegate's condition changes then
                // re-run UpdatePluginConditionAsync.
                _preferencePluginCondition = notificationPlugin;
                _preferencePluginCondition.PluginConditionChangeHandler += _preferencePluginCondition_PluginConditionChangeHandler;
            }

            // Reads the delegate's condition now rather than waiting for its next change
            // notification.
            await UpdatePluginConditionAsync();
        }

        /// <summary>
        /// Handles the PluginConditionChangeHandler of Preference Plugin Condition.
        /// </summary>
        private async void _preferencePluginCondition_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            // An async void handler: exceptions from the update are not observed by the event
            // raiser.
            await UpdatePluginConditionAsync();
        }

        #endregion

        #region Validations

        private void ValidatePreferenceData(object preferenceData)
        {
            _log.Trace("Validating preference data");

            Requires.NotNull(preferenceData, nameof(preferenceData));
        }

        private void ValidatePreferenceId(Guid preferenceId)
        {
            _log.Trace("Validating preferenceId");
            // An empty Guid is rejected before the try block, so callers get a plain
            // ArgumentException, not the operation's wrapper exception.
            if (preferenceId == Guid.Empty)
            {
                throw new ArgumentException("preferenceId should not be Guid.Empty", nameof(preferenceId));                
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Get Windows User Sid
        /// </summary>
        /// <returns>string Windows User SID</returns>
        private static string GetWindowsUserSid()
        {
            string sid;

            // Get SID from current user or find current
            try
            {
                // Uses the process token's SID; User can be null, which falls through to the
                // interactive-user lookup below.
                sid = WindowsIdentity.GetCurrent().User?.Value;
            }
            catch (SecurityException)
            {
                // When reading the process identity is denied, the SID comes from the interactive
                // user instead, and that object is disposed after use.
                using (InteractiveUser user = InteractiveUser.FindCurrent())
                {
                    sid = user.Sid;
                }
            }
            catch (Exception ex)
            {
                // Only the original message is kept; the caught exception is not attached as the
                // inner exception.
                throw new InvalidOperationException("GetWindowsUserSid failed: " + ex.Message);
            }

            if (!string.IsNullOrWhiteSpace(sid))
            {
                return sid;
            }
            else
            {
                // Reached when the process identity yielded a null or blank SID.
                return InteractiveUser.FindCurrent().Sid;
            }
        }

        /// <summary>
        /// Resolve the Manager Plugin
        /// </summary>
        private void ResolvePreferenceUnelevated()
        {
            if (_preferenceUnelevated != null)
            {
                return;
            }

            // StartIfNeeded lets the plugin manager start the delegate if it is not already
            // running.
            var plugin = _console.PluginManager.FindPluginByType(typeof(IPreferenceUnelevated),
                PluginResolution.StartIfNeeded);

            // If no plugin is found or it does not implement the interface, the field stays null
            // and every caller throws InvalidOperationException.
            if (plugin is IPreferenceUnelevated result)
            {
                _preferenceUnelevated = result;
            }
        }

        /// <summary>
        /// Update Torritix.Console.Preference Helper Plugin Condition
        /// </summary>
        private async Task<PluginCondition> UpdatePluginConditionAsync()
        {
            if (_preferenceUnelevated == null)
            {
                // Without a delegate, the plugin reports an error condition and raises the change
                // event.
                PluginCondition = new PluginErrorCondition();
                return PluginCondition;
            }

            // Registry to receive condition changes notification from Preference Unelevated
            if (_preferenceUnelevated is IFrameworkPluginConditionNotification notificationPlugin)
            {
                _preferencePluginCondition= notificationPlugin;
                // If the delegate does not implement the notification interface, this is skipped
                // and the previous condition stays in place.
                PluginCondition = await notificationPlugin.CurrentConditionAsync();
            }
            return PluginCondition;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Perform application-specific tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Unsubscribing drops the plugin manager's and the delegate's references to this
                // plugin's handlers; this runs only when called through Dispose().
                _console.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
                if (_preferencePluginCondition != null)
                {
                    _preferencePluginCondition.PluginConditionChangeHandler -= _preferencePluginCondition_PluginConditionChangeHandler;
                }
            }
            _disposed = true;
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        public void Dispose()
        {
            // Passes true so both event handlers are detached before the object is marked
            // disposed.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
