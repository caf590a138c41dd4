using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Interfaces;
using Torritix.Client.Framework.Interfaces;
using Microsoft;
using Newtonsoft.Json;
using BELVEDOR.Manager.Common;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// Notification preference plugin exposing interface methods.
    /// Refer NotificationPreferencePlugin-SET and NotificationPreferencePlugin-GET flow.
    /// </summary>
    /// <remarks>
    /// <para>
    /// NotificationPreferencePluginParameters is defined to pass the constructor arguments, so that
    /// we can avoid null reference parameters in constructor and we can inject the mock objects.
    /// Also created a separate constructor, which is used for unit testing other wise all the
    /// parameters should be filled.
    /// </para>
    /// </remarks>
    [Plugin("{07B84BE0-089F-41C2-896E-BCFA484B1425}", "SytaNix Notification Preference Plugin", PluginOrderGroupType.Normal, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(typeof(INotificationPreference))]
    [PublishedUnelevatedInterface(typeof(INotificationPreferenceUnelevated))]
    [PluginRequires(Id = "{9DD6DE48-F652-4D1F-8B0D-964C5978B089}", Version = "1.0.0")]
    public class NotificationPreferencePlugin : IAgentPlugin, INotificationPreference, INotificationPreferenceUnelevated, IDisposable
    {
        private const string LogId = "NtfPrefPgn";
        private const string PluginName = "SytaNix Notification Preference Plugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginId = "{07B84BE0-089F-41C2-896E-BCFA484B1425}";
        private const string PluginDescription = "Notification Preference";
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://torritix.example";
        private const string PublisherSupport = "Contact DCF Team.";
        private readonly ILog? _log;

        private IPreference? _preferencesPlugin;

        /// <summary>
        /// Key of the preference dictionary under which every user's notification settings are
        /// stored as one JSON document.
        /// </summary>
        private readonly Guid _preferencesDictionaryId = new Guid("{07634BF8-ED9C-4E7B-9F17-20A8FCE5753D}");

        // Adding a flag to detect redundant calls
        private bool _disposed = false;

        /// <summary>
        /// Function to get SID for the Session ID.
        /// </summary>
        private Func<uint, string> GetSidForSessionIdFunc { get; }

        /// <summary>
        /// Function to get the Preference plugin instance.
        /// </summary>
        private Func<IPreference> GetPreferencePluginFunc { get; }

        /// <summary>
        /// Function to get the caller context.
        /// </summary>
        private Func<IAsyncDataAccessor<ICallerContext>> GetCallerContextFunc { get; }

        /// <summary>
        /// Initialize an instance of NotificationPreferencePlugin
        /// </summary>
        /// <param name="agent">Agent object</param>
        public NotificationPreferencePlugin(IAgent agent)
            : this(agent, new NotificationPreferencePluginParameters(agent, LogId))
        {
        }

        /// <summary>
        /// Initialize an instance of NotificationPreferencePlugin
        /// </summary>
        /// <param name="agent">agent object</param> Agent object
        /// <param name="param">param object</param>
        internal NotificationPreferencePlugin(IAgent agent, INotificationPreferencePluginParameters param)
        {
            _log = param.Log;

            GetSidForSessionIdFunc = param.GetSidForSessionIdFunc;
            GetPreferencePluginFunc = param.GetPreferencePluginFunc;
            GetCallerContextFunc = param.GetCallerContextFunc;
        }

        /// <summary>
        /// Gets the AgentPluginInfo for this plugin
        /// </summary>
        /// <returns></returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo()
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginApiVersion = PluginVersion,
                PluginDescription = PluginDescription,
            };
        }

        /// <summary>
        /// Called when Agent Starts
        /// </summary>
        public void OnStartPlugin()
        {
            _log!.Info($"{nameof(NotificationPreferencePlugin)} - {nameof(OnStartPlugin)} started");
        }

        /// <summary>
        /// Called when Agent Stops
        /// </summary>
        public void OnStopPlugin()
        {
            _log!.Info($"{nameof(NotificationPreferencePlugin)} - {nameof(OnStopPlugin)} started");
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the notification setting from registry for the systray ID and notification type.
        /// </summary>
        /// <param name="sid">User SID</param>
        /// <param name="systrayId">Systray ID</param>
        /// <param name="priority">Notification priority</param>
        /// <returns>Task with boolean value</returns>
        public async Task<bool> GetNotificationPreferenceAsync(string sid, Guid systrayId, NotificationPriority priority)
        {
            _log?.Info($"Invoked {nameof(GetNotificationPreferenceAsync)}");
            // Each call validates the SID, rejects an empty GUID and an undefined priority value
            // before touching storage.
            Requires.NotNullOrWhiteSpace(sid, nameof(sid));
            Requires.NotDefault(systrayId, nameof(systrayId));
            Requires.Defined(priority, nameof(priority));

            return await GetPreferenceDataAsync(sid, systrayId, priority).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the notification setting to registry for the systray ID and notification type.
        /// </summary>
        /// <param name="sid">User SID</param>
        /// <param name="systrayId">Systray ID</param>
        /// <param name="priority">Notification priority</param>
        /// <param name="allowNotifications">Receive notification flag value</param>
        /// <returns>Task</returns>
        public async Task SetNotificationPreferenceAsync(string sid, Guid systrayId, NotificationPriority priority, bool allowNotifications)
        {
            _log?.Info($"Invoked {nameof(SetNotificationPreferenceAsync)}");
            Requires.NotNullOrWhiteSpace(sid, nameof(sid));
            Requires.NotDefault(systrayId, nameof(systrayId));
            Requires.Defined(priority, nameof(priority));

            await SetPreferenceDataAsync(sid, systrayId, priority, allowNotifications).ConfigureAwait(false);
        }

        /// <summary>
        /// Check the notification setting exists in registry for the systray ID and notification type.
        /// </summary>
        /// <param name="sid">User SID</param>
        /// <param name="systrayId">Systray ID</param>
        /// <param name="priority">Notification priority</param>
        /// <returns>Task with boolean value</returns>
        public async Task<bool> NotificationPreferenceExistsAsync(string sid, Guid systrayId, NotificationPriority priority)
        {
            _log?.Info($"Invoked {nameof(NotificationPreferenceExistsAsync)}");
            Requires.NotNullOrWhiteSpace(sid, nameof(sid));
            Requires.NotDefault(systrayId, nameof(systrayId));
            Requires.Defined(priority, nameof(priority));

            return await PreferenceDataExistsAsync(sid, systrayId, priority).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the notification setting from registry for the given systray ID and notification type.
        /// For getting UserSID context will be obtained from the caller's context.
        /// </summary>
        /// <param name="systrayId">Systray ID</param>
        /// <param name="priority">Notification priority</param>
        /// <returns>Task with boolean value</returns>
        public async Task<bool> GetNotificationPreferenceAsync(Guid systrayId, NotificationPriority priority)
        {
            _log?.Info($"Invoked {nameof(GetNotificationPreferenceAsync)}");
            Requires.NotDefault(systrayId, nameof(systrayId));
            Requires.Defined(priority, nameof(priority));

            // The SID is empty when the caller has no session ID; it is passed on as is, since the
            // Requires checks are only on the explicit-SID overloads.
            string sid = GetSidFromCaller();

            return await GetPreferenceDataAsync(sid, systrayId, priority).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the notification setting to registry for the given systray ID and notification type.
        /// </summary>
        /// <param name="systrayId">Systray ID</param>
        /// <param name="priority">Notification priority</param>
        /// <param name="allowNotifications">Receive notification flag value</param>
        /// <returns>Task</returns>
        public async Task SetNotificationPreferenceAsync(Guid systrayId, NotificationPriority priority, bool allowNotifications)
        {
            _log?.Info($"Invoked {nameof(SetNotificationPreferenceAsync)}");
            Requires.NotDefault(systrayId, nameof(systrayId));
            Requires.Defined(priority, nameof(priority));

            string sid = GetSidFromCaller();

            await SetPreferenceDataAsync(sid, systrayId, priority, allowNotifications).ConfigureAwait(false);
        }

        /// <summary>
        /// Check the notification setting exists in registry for the systray ID and notification type.
        /// </summary>
        /// <param name="systrayId">Systray ID</param>
        /// <param name="priority">Notification priority</param>
        /// <returns>Task with boolean value</returns>
        public async Task<bool> NotificationPreferenceExistsAsync(Guid systrayId, NotificationPriority priority)
        {
            _log?.Info($"Invoked {nameof(NotificationPreferenceExistsAsync)}");
            Requires.NotDefault(systrayId, nameof(systrayId));
            Requires.Defined(priority, nameof(priority));

            string sid = GetSidFromCaller();

            return await PreferenceDataExistsAsync(sid, systrayId, priority).ConfigureAwait(false);
        }

        /// <summary>
        /// Try fetching the SID based on the caller's context.
        /// </summary>
        /// <returns>Caller's context SID</returns>
        private string GetSidFromCaller()
        {
            // Get the caller's context
            ICallerContext callerContext = GetCallerContextFunc().Get();

            // Stays empty when the caller context has no session, so the lookup runs with an empty
            // SID.
            string sid = string.Empty;
            if (callerContext.SessionId is not null)
            {
                sid = GetSidForSessionIdFunc((uint)callerContext.SessionId);
            }

            string callerInfo = $"Caller: {callerContext.ClientName} with ID: {callerContext.AgentId}, in Session: {callerContext.SessionId}";
            _log?.Info(callerInfo);

            return sid;
        }

        /// <summary>
        /// Gets the notification preference data from the secure storage
        /// </summary>
        /// <param name="sid">User SID</param>
        /// <param name="systrayId">Systray GUID</param>
        /// <param name="priority">Notification priority</param>
        /// <returns>Boolean value which represent whether the notification allowed for the notification priority</returns>
        /// <exception cref="GetPreferenceException">Exception for get preference exception</exception>
        private async Task<bool> GetPreferenceDataAsync(string sid, Guid systrayId, NotificationPriority priority)
        {
            _log?.Info($"Invoked {nameof(GetPreferenceDataAsync)}");
            // Notifications are allowed unless a stored value says otherwise, so a missing user,
            // systray or priority entry means opted in.
            bool isNotificationAllowed = true;

            try
            {
                // The preference plugin is looked up lazily and cached once found; a null result
                // is retried on the next call.
                if (_preferencesPlugin is null)
                {
                    _preferencesPlugin = GetPreferencePluginFunc.Invoke();
                }

                if (_preferencesPlugin is not null)
                {
                    if (await _preferencesPlugin.UserPreferenceExistAsync(sid, _preferencesDictionaryId).ConfigureAwait(false))
                    {
                        string? notificationConfigurationJsonString = await _preferencesPlugin.GetUserPreferenceAsync(sid, _preferencesDictionaryId).ConfigureAwait(false);
                        // A null or malformed JSON string surfaces here and is rethrown below as
                        // GetPreferenceException.
                        MultiSystrayNotificationPreference? multiSystrayNotificationPreference = JsonConvert.DeserializeObject<MultiSystrayNotificationPreference?>(notificationConfigurationJsonString);

                        if (multiSystrayNotificationPreference?.ReceiveNotificationsDictionary is not null
                            && multiSystrayNotificationPreference.ReceiveNotificationsDictionary.TryGetValue(systrayId, out Dictionary<NotificationPriority, bool>? notificationTypeSettings)
                            && notificationTypeSettings is not null
                            && notificationTypeSettings.TryGetValue(priority, out bool isNotificationAllowedGotFromPreference))
                        {
                            _log?.Info($"{nameof(GetPreferenceDataAsync)} preference value {isNotificationAllowedGotFromPreference}");
                            isNotificationAllowed = isNotificationAllowedGotFromPreference;
                        }
                    }
                    else
                    {
                        _log?.Info($"{nameof(GetPreferenceDataAsync)} " + "User preference does not exist for sid " + sid);
                    }
                }
                else
                {
                    // Without the preference plugin the default of allowed is returned, not an
                    // error.
                    _log?.Info("IPreference plugin is null");
                }
            }
            catch (Exception ex)
            {
                string exMessage = $"GetNotificationPreferenceAsync failed: {ex.Message}";
                _log?.Error(ex, exMessage);
                throw new GetPreferenceException(exMessage, ex);
            }

            return isNotificationAllowed;
        }

        /// <summary>
        /// Check whether User preference exists or not
        /// </summary>
        /// <param name="sid">User SID</param>
        /// <param name="systrayId">Systray GUID</param>
        /// <param name="priority">Notification priority</param>
        /// <returns>Boolean value which represent whether the User preference data exists or not</returns>
        /// <exception cref="PreferenceExistException">Exception for prefrence exists exception</exception>
        private async Task<bool> PreferenceDataExistsAsync(string sid, Guid systrayId, NotificationPriority priority)
        {
            _log?.Info($"Invoked {nameof(PreferenceDataExistsAsync)}");
            try
            {
                if (_preferencesPlugin is null)
                {
                    _preferencesPlugin = GetPreferencePluginFunc.Invoke();
                }

                if (_preferencesPlugin is not null)
                {
                    // Checks the user entry first so that a missing user returns false without
                    // reading storage.
                    if (await _preferencesPlugin.UserPreferenceExistAsync(sid, _preferencesDictionaryId).ConfigureAwait(false))
                    {
                        string? notificationConfigurationJsonString = await _preferencesPlugin.GetUserPreferenceAsync(sid, _preferencesDictionaryId).ConfigureAwait(false);
                        MultiSystrayNotificationPreference? multiSystrayNotificationPreference = JsonConvert.DeserializeObject<MultiSystrayNotificationPreference?>(notificationConfigurationJsonString);

                        if (multiSystrayNotificationPreference?.ReceiveNotificationsDictionary is not null
                            && multiSystrayNotificationPreference.ReceiveNotificationsDictionary.TryGetValue(systrayId, out Dictionary<NotificationPriority, bool>? notificationTypeSettings)
                            && notificationTypeSettings is not null
                            && notificationTypeSettings.TryGetValue(priority, out bool value))
                        {
                            // True only when this exact systray and priority pair has a stored
                            // value, whatever that value is.
                            return true;
                        }
                    }
                    else
                    {
                        _log?.Info($"{nameof(PreferenceDataExistsAsync)} " + "User preference does not exist for sid " + sid);
                    }
                }
                else
                {
                    _log?.Info("IPreference plugin is null");
                }
            }
            catch (Exception ex)
            {
                string exMessage = $"{nameof(NotificationPreferenceExistsAsync)} failed: {ex.Message}";
                _log?.Error(ex, exMessage);
                throw new PreferenceExistException(exMessage, ex);
            }

            // Also returned when the preference plugin is missing.
            return false;
        }

        /// <summary>
        /// Sets the notification preference data
        /// <para> If the preference data is not existing, then adds a new entry into the secure storage</para>
        /// </summary>
        /// <param name="sid">User SID</param>
        /// <param name="systrayId">Systray GUID</param>
        /// <param name="priority">Notification priority</param>
        /// <param name="allowNotifications">Receive notification flag</param>
        /// <exception cref="SetPreferenceException">Exception for set preference exception</exception>
        private async Task SetPreferenceDataAsync(string sid, Guid systrayId, NotificationPriority priority, bool allowNotifications)
        {
            _log?.Info($"Invoked {nameof(SetPreferenceDataAsync)}");
            _log?.Trace($"{nameof(SetPreferenceDataAsync)} sid {sid}, systrayId {systrayId}, priority {priority}, allowNotifications {allowNotifications}");
            try
            {
                if (_preferencesPlugin is null)
                {
                    _preferencesPlugin = GetPreferencePluginFunc.Invoke();
                }

                if (_preferencesPlugin is not null)
                {
                    MultiSystrayNotificationPreference? multiSystrayNotificationPreference = null;

                    // If User preference exists then set notification preference
                    if (await _preferencesPlugin.UserPreferenceExistAsync(sid, _preferencesDictionaryId).ConfigureAwait(false))
                    {
                        _log?.Info($"{nameof(SetPreferenceDataAsync)} " + "User preference exists for sid " + sid);
                        string? notificationConfigurationJsonString = await _preferencesPlugin.GetUserPreferenceAsync(sid, _preferencesDictionaryId).ConfigureAwait(false);
                        multiSystrayNotificationPreference = JsonConvert.DeserializeObject<MultiSystrayNotificationPreference?>(notificationConfigurationJsonString);
                    }

                    // A new user, or stored JSON that deserializes to null, starts from an empty
                    // document.
                    multiSystrayNotificationPreference ??= new MultiSystrayNotificationPreference();
                    multiSystrayNotificationPreference.ReceiveNotificationsDictionary ??= new Dictionary<Guid, Dictionary<NotificationPriority, bool>>();

                    if (!multiSystrayNotificationPreference.ReceiveNotificationsDictionary.TryGetValue(systrayId, out Dictionary<NotificationPriority, bool>? alertTypeNotificationPreferences))
                    {
                        multiSystrayNotificationPreference.ReceiveNotificationsDictionary[systrayId] = new Dictionary<NotificationPriority, bool>();
                    }

                    // Adds the priority if missing, otherwise overwrites it; either way the entry
                    // ends up as allowNotifications.
                    if (!multiSystrayNotificationPreference.ReceiveNotificationsDictionary[systrayId].TryGetValue(priority, out bool isNotificationAllowed))
                    {
                        _ = multiSystrayNotificationPreference.ReceiveNotificationsDictionary[systrayId].TryAdd(priority, allowNotifications);
                    }
                    else
                    {
                        multiSystrayNotificationPreference.ReceiveNotificationsDictionary[systrayId][priority] = allowNotifications;
                    }

                    string? secureData = JsonConvert.SerializeObject(multiSystrayNotificationPreference);

                    // The read and write are separate calls with no lock here, so two concurrent
                    // sets for the same user can lose one update.
                    await _preferencesPlugin.SetUserPreferenceAsync(sid, _preferencesDictionaryId, secureData).ConfigureAwait(false);
                }
                else
                {
                    _log?.Info("IPreference plugin is null");
                }
            }
            catch (Exception ex)
            {
                string exMessage = $"{nameof(SetPreferenceDataAsync)} failed: {ex.Message}";
                _log?.Error(ex, exMessage);
                throw new SetPreferenceException(exMessage, ex);
            }
        }

        /// <summary>
        /// This method performs the cleanup of allocated resources in this class of the plugin
        /// and allow the derived class to free up its resources
        /// </summary>
        /// <param name="disposing">as true a standard dispose method otherwise  called from the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
