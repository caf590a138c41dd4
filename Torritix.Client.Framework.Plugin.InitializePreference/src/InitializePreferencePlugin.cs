/*
 * Seeds per-user preferences when a user session changes, and keeps notification priority
 * preferences in step with a machine-wide registry key. A session-change event hands the session
 * id to a thread-pool task. That task resolves the user's SID, copies registry priorities into the
 * notification preference plugin, writes a default notification preference, and sets the telemetry
 * preference from a parsed telemetry file when none exists. A registry watcher started in the
 * constructor triggers a delayed re-read of the same key. Both paths share the sid field and take
 * the one-slot _lock, so they never run at the same time.
 */
using BELVEDOR.Common.Helpers;
using BELVEDOR.Manager.Common;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.IO;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Newtonsoft.Json;
using System.Threading;
using System.IO;

namespace BELVEDOR.InitializePreferencePlugin
{
    [Publisher(
    Name = PublisherCompany,
    Website = PublisherWebsite,
    Support = PublisherSupport
    )]
    [Plugin(
        PluginId,
        PluginName,
        PluginOrderGroupType.LayerMiddle100,
        Version = PluginVersion
    )]
    [Descriptor(Description = PluginDescription)]
    [PluginRequires(Id = "{9DD6DE48-F652-4D1F-8B0D-964C5978B089}", Version = "1.0.0")]

    public class InitializePreferencePlugin :
         IAgentPlugin, IDisposable
    {
        private const string PluginName = "Initialize Preference Plugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginId = "{7FE6DE58-F122-4B1F-1B0D-164C5977B060}";
        private const string PluginDescription = "Initialize Preferences Manager Plugin";
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://torritix.com";
        private const string PublisherSupport = "Contact DCF Team.";
        /// <summary>
        /// OnSessionChange refuses session id 0 before any SID lookup is attempted.
        /// </summary>
        private const int DefaultSession = 0;
        private bool _disposed;

        private const string LogId = "IniPrfPgn";
        private readonly IAgent _agent;
        private readonly ILog _log;
        /// <summary>
        /// Cancelled in Dispose. Its token goes to the session-change Task.Run and to both lock
        /// waits, so queued session work and waiting runs stop once the plugin is disposed.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new ();
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// One-slot semaphore that serializes OnSessionChange and OnPriorityChanged, which both
        /// read and write sid and the preference stores.
        /// </summary>
        readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Preference id passed to UserPreferenceExistAsync and SetUserPreferenceAsync for the
        /// telemetry consent entry.
        /// </summary>
        private readonly Guid _telemetryId = new Guid("{E458696A-82E3-4904-9391-784483F0B17E}");
        /// <summary>
        /// Preference id under which the ReceiveNotifications default is checked and stored.
        /// </summary>
        private readonly Guid _notificationId = new Guid("{BBCD730C-10AC-4B40-8365-72AC9BE5155D}");
        private readonly RegistryWatcher _registryWatcher;
        /// <summary>
        /// The watcher path is prefixed with this wrapper's Hive, while SubKeyExists, GetSubKeys
        /// and GetEnumeratedValues get the same path without it.
        /// </summary>
        private readonly IRegistryLocalMachine registryWrapper = RegistryWrapper.LocalMachine;

        /// <summary>
        /// SID of the last resolved user, shared by the session-change and registry-change paths.
        /// Every session change resets it before the lookup, and OnPriorityChanged reuses it
        /// whenever it is set.
        /// </summary>
        private string sid;
        /// <summary>
        /// Seconds between SID lookup attempts in GetWindowsUserSid.
        /// </summary>
        private const int RetryTimeSpan = 10;

        /// <summary>
        /// Injected lookups. The public constructor takes them from
        /// InitializePreferencePluginParameters, and tests can supply their own. Both plugin
        /// lookups may return null, and callers check for that before use.
        /// </summary>
        private Func<uint, string> GetSidForSessionIdFunc { get; }
        private Func<IPreference?> GetPreferencePluginFunc { get; }
        private Func<INotificationPreference?> GetNotificationPreferencePluginFunc { get; }

        public InitializePreferencePlugin(IAgent agent) : this(
            agent,
            new InitializePreferencePluginParameters(agent, LogId))
        {
        }

        /// <summary>
        /// constructor for Unit testing
        /// </summary>
        /// <param name="agent"></param>
        /// <param name="param"></param>
        internal InitializePreferencePlugin(IAgent agent, IInitializePreferencePluginParameters param)
        {
            _agent = agent;
            _log = param.Log;
            GetSidForSessionIdFunc = param.GetSidForSessionIdFunc;
            GetPreferencePluginFunc = param.GetPreferencePluginFunc;
            GetNotificationPreferencePluginFunc = param.GetNotificationPreferencePluginFunc;
            _cancellationToken = cancellationTokenSource.Token;
            // The watcher raises Changed as soon as Start runs, so a registry change can reach
            // OnPriorityChanged before OnStartPlugin has registered for session events.
            var keyToBeWatched = Path.Combine(registryWrapper.Hive, "SOFTWARE\\Torritix\\Notification Manager", "NotificationPreferenceSettings");
            _registryWatcher = new RegistryWatcher(keyToBeWatched);
            _registryWatcher.Changed += OnPriorityRegistryChanged;
            _registryWatcher.Start();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IAgentPlugin

        /// <inheritdoc />
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // PluginApiVersion reuses the plugin version string.
            return new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginApiVersion = PluginVersion,
                PluginDescription = PluginDescription
            };
        }

        /// <inheritdoc /> 
        public void OnStartPlugin()
        {
            _log.Info("InitializePreferencePlugin - OnStartPlugin started");
            StartPlugin();
        }

        /// <inheritdoc /> 
        public void OnStopPlugin()
        {
            // Only logs here. The session-event registration and the registry watcher are torn
            // down in Dispose.
            _log.Trace("InitializePreferencePlugin - OnStopPlugin started");
        }
        #endregion

        #region IAgentAgent_SessionChangeEvent Members

        private void StartPlugin()
        {
            _log.Info("StartPlugin started");
            try
            {
                // Subscribes OnSessionChangeEvent. Dispose uses the same id string to unregister.
                _agent.RegisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChangeEvent);
                _log.Trace("RegisterForEvent called successfully");
            }
            catch (Exception ex)
            {
                // A failed registration is logged and swallowed. The plugin then stays loaded
                // without receiving session changes, while the registry watcher keeps working.
                var message = "OnStartPlugin failed: " + ex.Message;
                _log.Error(ex, message);
            }
        }

        private void OnSessionChangeEvent(object sender, EventManagerArgs e)
        {
            _log.Info("OnSessionChangeEvent started");
            // Drops, with an error log, any event whose args are not SessionChangeEventArgs or
            // whose Reason is not a defined SessionChangeEventType value.
            if (e is not SessionChangeEventArgs args)
            {
                _log.Error("OnSessionChangeEvent: SessionChangeEventArgs not found");
                return;
            }

            if (!Enum.IsDefined(typeof(SessionChangeEventType), args.Description.Reason))
            {
                _log.Error("OnSessionChangeEvent: Invalid SessionChangeEventType");
                return;
            }

            // Fire-and-forget: the agent's callback returns at once while the work waits for _lock
            // on the thread pool. If the token is already cancelled, the task never starts.
            _ = Task.Run(() => HandleSessionChangeEvent(args.Description), _cancellationToken);
        }

        private async Task HandleSessionChangeEvent(SessionChangeInfo sessionChangeInfo)
        {
            string logId = $"{nameof(HandleSessionChangeEvent)}";
            _log.Info($"{logId} started with {sessionChangeInfo.Reason} for session id : {(uint)sessionChangeInfo.SessionId}");
            await OnSessionChange((uint)sessionChangeInfo.SessionId);
            _log.Trace($"{logId} OnSessionChangeEvent completed with{sessionChangeInfo.Reason} for session id : {(uint)sessionChangeInfo.SessionId}");
        }
      
        /// <summary>
        /// Task to be opperated on session change event
        /// </summary>
        /// <returns></returns>
        private async Task OnSessionChange(uint sessionId)
        {
            _log.Info("OnSessionChange started");
            // The wait sits before the try, so the finally releases only a slot that was actually
            // taken. A cancelled wait throws out of this method without touching the semaphore.
            await _lock.WaitAsync(_cancellationToken);
            _log.Trace("OnSessionChange lock");
            string logId = $"{nameof(OnSessionChange)}";

            try
            {
                _log.Trace($"{logId} started for session id : {sessionId}");
                if (sessionId == DefaultSession)
                {
                    _log.Error("OnSessionChange SessionId is invalid.");
                    return;
                }

                // Writes the shared sid field instead of returning a value. The field is null
                // whenever the lookup throws or yields whitespace, and that ends this run.
                UpdateSidForSessionIdOrNullAsync(sessionId);
                _log.Trace("OnSessionChange sid generated : " + sid);
                if (string.IsNullOrWhiteSpace(sid))
                {
                    return; 
                }

                // A missing preference plugin stops the run before the registry priorities are
                // copied, because that step comes after this check. When the plugin is found,
                // registry priorities are applied on every session change, even if both
                // preferences below already exist.
                var prefPlugin = GetPreferencePluginFunc();
                _log.Trace($"{logId} PreferencePlugin invoked : {prefPlugin}");
                if (prefPlugin == null)
                {
                    _log.Error("OnSessionChange failed:  Preference plugin not found");
                    return;
                }

                // Read priorities from registry and set/update Notification Preferences to database
                await ReadNotificationPrioritiesFromRegistry(sid);

                // Check if Notification preferences already exists for the user
                bool notificationPrefExist = await prefPlugin.UserPreferenceExistAsync(sid, _notificationId);
                _log.Trace($"{logId} PreferencePlugin UserPreferenceExistAsync invoked for sid: {sid} and NotificationPreferenceId : {_notificationId}");
                if (notificationPrefExist)
                {
                    _log.Info($"{logId} Notification Preference data already exist for sid: {sid} and NotificationPreferenceId : {_notificationId}");
                }
                else
                {
                    // Only a missing notification preference gets the default ReceiveNotifications
                    // = true. An existing one is never overwritten.
                    string notificationPreferenceDatastring = JsonConvert.SerializeObject(new NotificationPreference
                    {
                        ReceiveNotifications = true
                    });
                    await prefPlugin.SetUserPreferenceAsync(sid, _notificationId, notificationPreferenceDatastring);
                    _log.Info($"{logId} Notification Preference data saved to database for sid: {sid} and NotificationPreferenceId : {_notificationId} with ReceiveNotifications set to true");
                }
                
                // Check if preferences already exists for the user
                bool prefExist = await prefPlugin.UserPreferenceExistAsync(sid, _telemetryId);
                _log.Trace($"{logId} PreferencePlugin UserPreferenceExistAsync invoked for sid: {sid} and TelemetryPreferenceId : {_telemetryId}");
                // An existing telemetry preference ends the run, so the telemetry files are parsed
                // only for users who have none yet.
                if (prefExist)
                {
                    _log.Info($"{logId} Telemetry Preference data already exist for sid: {sid} and TelemetryPreferenceId : {_telemetryId}");
                    return;
                }

                // Parse the telemetry file to check user's decision enum
                var telemetryParseResponse = TelemetryFileTracker.ParseTelemetryFiles(_log, null);
                _log.Info($"{logId}: User response obtained from parsing telemetry file is {telemetryParseResponse} for sid: {sid} and TelemetryPreferenceId : {_telemetryId}");
                // Unknown writes nothing, so the files are parsed again on the next session change
                // for this user. Consent and NoConsent store CustomerExperienceImprovement as true
                // or false. Any other value matches no case and writes nothing.
                switch (telemetryParseResponse)
                {
                    case TelemetryParseResponse.Unknown:
                        _log.Trace($"{logId} User response TelemetryParseResponse.Unknown obtained from parsing telemetry file for sid: {sid} and TelemetryPreferenceId : {_telemetryId}.");
                        break;
                    case TelemetryParseResponse.Consent:
                        _log.Trace($"{logId} User response TelemetryParseResponse.Consent obtained from parsing telemetry file for sid: {sid} and TelemetryPreferenceId : {_telemetryId}.");
                        string preferenceTrueDatastring = JsonConvert.SerializeObject(new TelemetryPreference
                        {
                            CustomerExperienceImprovement = true
                        });

                        // Add preference flag
                        await prefPlugin.SetUserPreferenceAsync(sid, _telemetryId, preferenceTrueDatastring);
                        _log.Trace($"{logId} SetUserPreferenceAsync succeeded for sid: {sid} and TelemetryPreferenceId : {_telemetryId} with TelemetryPreference.CustomerExperienceImprovement set to true.");
                        break;
                    case TelemetryParseResponse.NoConsent:
                        _log.Trace($"{logId} User response TelemetryParseResponse.NoConsent obtained from parsing telemetry file for sid: {sid} and TelemetryPreferenceId : {_telemetryId}.");
                        string preferenceFalseDatastring = JsonConvert.SerializeObject(new TelemetryPreference
                        {
                            CustomerExperienceImprovement = false
                        });
                        
                        // Add preference flag
                        await prefPlugin.SetUserPreferenceAsync(sid, _telemetryId, preferenceFalseDatastring);
                        _log.Trace($"{logId} SetUserPreferenceAsync succeeded forfor sid: {sid} and TelemetryPreferenceId : {_telemetryId} with TelemetryPreference.CustomerExperienceImprovement set to false.");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures from the plugin calls, registry-independent steps or parsing are logged
                // and swallowed, so the finally still releases the lock.
                var message = "OnSessionChange failed: " + ex.Message;
                _log.Error(ex, message);
            }
            finally 
            { 
                _lock.Release();
                _log.Trace("OnSessionChange unlock");
            }
        }

        private void UpdateSidForSessionIdOrNullAsync(uint sessionId)
        {
            // Cleared first, so a thrown lookup leaves sid null instead of holding the previous
            // user's SID.
            sid = null;
            try
            {
                _log.Trace("UpdateSidForSessionIdOrNullAsync started");
                sid = GetSidForSessionIdFunc.Invoke(sessionId);
                if (string.IsNullOrWhiteSpace(sid))
                {
                    _log.Trace("UpdateSidForSessionIdOrNullAsync failed with null sid.");
                    sid = null;
                }
                _log.Trace("UpdateSidForSessionIdOrNullAsync successfully completed with sid: " + sid);
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException is logged only at trace level and other exceptions as
                // errors. In both cases sid stays null.
                var message = "UpdateSidForSessionIdOrNullAsync failed: " + ex.Message;
                _log.Trace(ex, message);
            }            
            catch (Exception ex)
            {
                var message = "UpdateSidForSessionIdOrNullAsync failed: " + ex.Message;
                _log.Error(ex, message);
            }
        }

        #endregion

        #region Priority HKLM watcher

        private void OnPriorityRegistryChanged(object sender, EventArgs e)
        {
            // Each Changed event starts its own run: it waits 5 seconds on the thread pool, then
            // calls OnPriorityChanged, which queues behind _lock. This Task.Run is not given the
            // cancellation token.
            _ = Task.Run(async () =>
            {
                await Task.Delay(5000).ConfigureAwait(false);
                await OnPriorityChanged();
            });
        }

        private async Task OnPriorityChanged()
        {
            _log.Info("OnPriorityChanged started");
            await _lock.WaitAsync(_cancellationToken);
            _log.Trace("OnPriorityChanged lock");
            try
            {
                // Reuses the SID from the last session change when one is held. Otherwise it looks
                // up the active user session's SID and stores it in the shared field for later
                // runs.
                sid = string.IsNullOrWhiteSpace(sid) ? await GetWindowsUserSid() : sid;                
                if (string.IsNullOrWhiteSpace(sid))
                {
                    _log.Info("OnPriorityChanged failed with null sid");                    
                    return;
                }
                await ReadNotificationPrioritiesFromRegistry(sid);                
            }
            catch (Exception ex)
            {                
                _log?.Error(ex, "OnPriorityChanged failed");
            }
            finally
            {
                _lock.Release();
                _log.Trace("OnPriorityChanged unlock");
            }
        }

        private async Task ReadNotificationPrioritiesFromRegistry(string sid)
        {
            _log.Info("ReadNotificationPrioritiesFromRegistry started for user: " + sid);
            try
            {
                // Same key the watcher observes, without the hive prefix. Each subkey name under
                // it is treated as a product GUID string.
                var settingsPath = Path.Combine("SOFTWARE\\Torritix\\Notification Manager", "NotificationPreferenceSettings");
                if (!registryWrapper.SubKeyExists(settingsPath))
                {
                    _log.Info("ReadNotificationPrioritiesFromRegistry Notification Preference Settings registry entry not found");
                    return;
                }
                var installedProducts = registryWrapper.GetSubKeys(settingsPath);
                if (installedProducts == null || installedProducts.Length < 1)
                {
                    _log?.Info("ReadNotificationPrioritiesFromRegistry No installed product found");
                    return;
                }
                // For each product, a valid NotificationsUnsubscribed value on the product key
                // applies to both Low and High priorities. Otherwise each numbered priority subkey
                // is read separately. Example: a product value of 2 sets Low and High with
                // allowNotification false.
                foreach (string systray in installedProducts)
                {
                    var systrayKeyPath = Path.Combine(settingsPath, systray);
                    var value = ReadPriorityValue(systrayKeyPath);
                    if (IsValidValue(value))
                    {
                        await UpdatePreferenceInDB(sid, systray, value.Value);
                    }
                    else
                    {
                        await ReadSpecificPriorities(sid, systray, systrayKeyPath);
                    }
                }
            }
            catch (Exception ex)
            {                
                // An exception from any product ends the loop, so the products after it in the
                // list are skipped for this run.
                _log?.Error(ex, "ReadNotificationPrioritiesFromRegistry failed: Error in reading Notification Preference settings for installed products");
            }
        }

        private async Task ReadSpecificPriorities(string sid, string systray, string systrayKeyPath)
        {
            _log.Info($"ReadSpecificPriorities started for user: {sid} and systray: {systray}");
            // Subkey names are expected to be integer priority numbers. A name that does not
            // parse, or a subkey without a value of 1 or 2, is skipped with a log line while the
            // loop continues.
            var prioritiesPath = registryWrapper.GetSubKeys(systrayKeyPath);
            foreach (string priority in prioritiesPath)
            {
                var priorityKeyPath = Path.Combine(systrayKeyPath, priority);
                var unsubscribeValue = ReadPriorityValue(priorityKeyPath);                
                var priorityValue = GetPriorityFromKey(priority);
                if (priorityValue != null && IsValidValue(unsubscribeValue))
                {
                    await UpdatePreferenceInDB(sid, systray, unsubscribeValue.Value, priorityValue);
                }
                else
                {                   
                    _log.Info("ReadSpecificPriorities failed to read valid values");
                }
            }
        }

        private async Task UpdatePreferenceInDB(string sid, string systrayId, int unsubscribed, NotificationPriority? priority = null)
        {
            _log.Info($"UpdatePreferenceInDB started for user: {sid} and systrayId: {systrayId}");
            var notificationPrefPlugin = GetNotificationPreferencePluginFunc.Invoke();
            if (notificationPrefPlugin == null)
            {
                _log.Error("UpdatePreferenceInDB failed: Notification Preference plugin not found");
                return;
            }
            // Throws when the product subkey name is not a GUID string. The exception reaches the
            // catch in ReadNotificationPrioritiesFromRegistry.
            var systrayGuid = new Guid(systrayId);
            // A value of 1 maps to allowNotification true, and 2, the only other value that passes
            // IsValidValue, maps to false.
            bool allowNotification = unsubscribed == 1 ? true : false;
            // Existing entries are never overwritten: a priority is written only when
            // NotificationPreferenceExistsAsync reports none. Registry changes therefore reach
            // only users and priorities that have no stored preference yet.
            if (priority == null)
            {
                if (!await notificationPrefPlugin.NotificationPreferenceExistsAsync(sid, systrayGuid, NotificationPriority.Low))
                {
                    await notificationPrefPlugin.SetNotificationPreferenceAsync(sid, systrayGuid, NotificationPriority.Low, allowNotification);
                }
                if (!await notificationPrefPlugin.NotificationPreferenceExistsAsync(sid, systrayGuid, NotificationPriority.High))
                {
                    await notificationPrefPlugin.SetNotificationPreferenceAsync(sid, systrayGuid, NotificationPriority.High, allowNotification);
                }
            }
            else
            {
                if (!await notificationPrefPlugin.NotificationPreferenceExistsAsync(sid, systrayGuid, priority.Value))
                {
                    await notificationPrefPlugin.SetNotificationPreferenceAsync(sid, systrayGuid, priority.Value, allowNotification);
                }
            }            
        }

        private int? ReadPriorityValue(string registryKey)
        {
            int? value = null;
            if (registryWrapper.SubKeyExists(registryKey))
            {
                // Only the NotificationsUnsubscribed value is used, matched by an ordinal,
                // case-sensitive name comparison. A missing key or value yields null. The cast
                // expects a DWORD, which comes back as a boxed int.
                IReadOnlyDictionary<string, object> keyValues = registryWrapper.GetEnumeratedValues(registryKey, ExceptionCheckBehavior.DoNotThrowIfKeyNotFound, _log);

                foreach (KeyValuePair<string, object> item in keyValues)
                {
                    if (string.Equals(item.Key, "NotificationsUnsubscribed"))
                    {
                        value = (int)item.Value;
                        break;
                    }
                }
            }
            return value;
        }

        private static NotificationPriority? GetPriorityFromKey(string priorityValue)
        {
            // Example: subkey "1" gives (NotificationPriority)1 and "abc" gives null. The parsed
            // number is cast without checking that it is a defined member.
            return int.TryParse(priorityValue, out int priorityInt) ? (NotificationPriority)priorityInt : null;
        }

        private static bool IsValidValue(int? inputValue)
        {
            // Only 1 and 2 count as valid. Null or any other number sends the caller to its
            // per-priority path or to the skip branch.
            return inputValue is 1 or 2 ? true : false;
        }

        #endregion

        private async Task<string?> GetWindowsUserSid()
        {
            _log.Info("GetWindowsUserSid started");
            string? localSid = null;

            try
            {
                uint sessionId = Platform.Instance.GetActiveUserSessionId();
                // Rejects session 0 and uint.MaxValue, returning null without a lookup.
                if (sessionId is 0 or uint.MaxValue)
                {
                    var invalidMessage = $"{nameof(GetWindowsUserSid)} SessionId - {sessionId} is invalid";
                    _log.Error(invalidMessage);
                    return localSid;
                }
                // Hands the injected SID lookup to RetryOperation.Retry with a 10-second interval
                // and a count of 3, then treats a whitespace result as null.
                localSid = await RetryOperation.Retry(sessionId, GetSidForSessionIdFunc, TimeSpan.FromSeconds(RetryTimeSpan), 3).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(localSid))
                {
                    _log.Info("GetWindowsUserSid failed with null sid.");
                    localSid = null; 
                }
                _log.Info("GetWindowsUserSid successfully completed with sid: " + localSid);
            }
            catch (Exception ex)
            {
                var message = "GetWindowsUserSid failed: " + ex.Message;
                _log.Error(ex, message);
            }
            return localSid;
        }

        /// <summary>
        /// Runs once. With disposing true, it also cancels pending lock waits and not-yet-started
        /// session tasks, detaches and disposes the registry watcher, and unregisters from session
        /// events. With disposing false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                _lock.Dispose();
                _log.Trace("Dispose _lock Disposed.");
                if (_registryWatcher is not null)
                {
                    _registryWatcher.Changed -= OnPriorityRegistryChanged;
                    _registryWatcher.Dispose();
                }
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                _agent.UnregisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChangeEvent);
                _log.Trace("Dispose UnregisterForEvent called.");
            }
            _disposed = true;
        }
    }
}
