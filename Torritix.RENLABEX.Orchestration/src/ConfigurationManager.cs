/*
 * Implements the configuration request plugin that takes flag configuration from the SupportAssist
 * app and answers whether midnight and realtime transmission are allowed. Consent comes from a
 * ConsentHelper, is cached as a tri-state value and is updated by the helper's change event.
 * Transmission flags are persisted in a persistent store and loaded at construction. The privacy
 * mode is kept as a DWORD under the orchestrator registry key and pushed to the Transmission
 * configuration handler when it changes. Initialization is signaled once a consent value is known
 * and the Transmission handler has been captured from a PluginsStarted event, and requests wait on
 * the initialization support before acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.Orchestrator;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

using DotNext.Threading;

using Microsoft;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;

using RENLABEXPluginORCHID = Torritix.TechHub.Common.PluginInformation.Orchestration.ConfigurationManager;
using TransmissionConfigurationRequestHandler = Torritix.TechHub.Transmission.IConfigurationRequestHandler;
using TransmissionPrivacyMode = Torritix.TechHub.Transmission.TransmissionPrivacyMode;

using BelvedorTelemetryConsent = BELVEDOR.Manager.Interfaces.ITelemetryConsent;

namespace Torritix.RENLABEX.Orchestration {
    /// <summary>
    /// The required plugin uses the same GUID as TelemetryConsentPluginId.
    /// </summary>
    [DtpPlugin("{5B615E53-F9E3-4357-B08B-3A68CFC705B2}", Name, Description)]
    [DtpPublisher]
    [PublishedInterface(typeof(IConfigurationRequestHandler), typeof(IInitializationNotificationSupport))]
    [PluginRequires(Id = "{3B0E026C-40B7-4914-9067-42BEDCE5609F}", Version = "3.1.3.8174", AllowDynamicResolving = true)]

    [DependencyKnownTypes(typeof(BelvedorTelemetryConsent), typeof(TransmissionConfigurationRequestHandler))]

    public class ConfigurationManager: DebugExProperty, IAgentPlugin, IInitializationNotificationSupport, IDisposableObservable, IConfigurationRequestHandler, ISupportAssistTransmissionFlagsProvider, IDisposable
    {
        private const string Name = "Configuration Manager Plugin";
        private const string LogId = "CfgManager";
        private const string Description = "Plugin to handle configuration requests.";
        /// <summary>
        /// Registry key read for per-flag override strings, which take precedence over the
        /// persisted flags.
        /// </summary>
        private const string TransmissionConfigKey = @"SOFTWARE\Torritix\DTP.Transmission\Configuration";
        /// <summary>
        /// Registry key holding the PrivacyMode DWORD that SavePrivacyMode writes and
        /// GetCurrentPrivacyMode reads.
        /// </summary>
        private const string OrchestratorConfigKey = @"SOFTWARE\Torritix\DTP.Orchestrator\Configuration";
        private const string PrivacyModeKey = "PrivacyMode";
        private const string PrivacyModeAnonymizeAtTransmission = "AnonymizeAtTransmission";
        private const string PrivacyModeAnonymizeAtCollection = "AnonymizeAtCollection";
        private const string PrivacyModeDisabled = "Disabled";

        /// <summary>
        /// These integer values are what is stored in the registry and compared against when
        /// deciding whether the mode changed.
        /// </summary>
        private enum PrivacyModes
        {
            Disabled = 0,
            AnonymizeAtTransmission = 1,
            AnonymizeAtCollection = 2
        }

        const string TelemetryConsentPluginId = "{3B0E026C-40B7-4914-9067-42BEDCE5609F}";
        private readonly IAgent _agent;
        private readonly IDtpLog _log;
        private readonly IConsentHelper _consentHelper;

        /// <summary>
        /// Backing int for the tri-state consent: -1 unknown, 0 refused, 1 given. It is kept as an
        /// int so it can be read and written with Interlocked from several threads.
        /// </summary>
        private int _isConsentGivenValue = -1;
        private bool? _isConsentGiven
        {
            get
            {
                // CompareExchange with equal value and comparand is an atomic read that never
                // changes the field.
                int value = Interlocked.CompareExchange(ref _isConsentGivenValue, 0, 0);
                return value == -1 ? null : value == 1;
            }
            set
            {
                int newValue = value.HasValue ? (value.Value ? 1 : 0) : -1;
                Interlocked.Exchange(ref _isConsentGivenValue, newValue);
            }
        }
        private readonly InitializationNotificationSupport _notificationSupport;

        private const string MidnightTransmission = "MidnightTransmission";
        private const string RealtimeTransmission = "RealtimeTransmission";
        /// <summary>
        /// Null means nothing is stored or received yet; IsTransmissionEnabledAsync treats null as
        /// disabled unless the registry overrides it.
        /// </summary>
        private bool? _midnightTransmissionEnabled;
        private bool? _realtimeTransmissionEnabled;

        private readonly IPersistentStore _persistentStore;
        private const string PrivacyModeSection = "PrivacyMode";

        private TransmissionConfigurationRequestHandler? _transmissionConfigurationRequestHandler;

        private readonly ClientAppId _supportAssistAppId = ApplicationContracts.ApplicationGuid("SupportAssist");

        internal ConfigurationManager(
            IAgent agent,
            IPersistentStore? persistentStore,
            IDtpLog? log
        )
        {
            _agent = agent;
            _log = log ?? DtpLog.Create(LogId);

            //Subscribing to plugin start event
            ((IPluginManagerExposer)_agent).PluginManager.PluginsStarted += PluginManager_PluginsStarted;

            // The helper makes its own PluginsStarted subscription to capture the consent plugin,
            // separate from the one above for the Transmission handler.
            _consentHelper = new ConsentHelper(_agent);
            _consentHelper.TelemetryConsentChanged += TelemetryConsentChanged;

            _persistentStore = persistentStore ?? new PersistentStore(_log);
            // Loaded here so that queries see the persisted values before any configuration
            // arrives.
            LoadTransmissionFlags();

            // Both conditions must hold before initialization is signaled: consent resolved to a
            // value, and the Transmission handler captured.
            _notificationSupport = new InitializationNotificationSupport(this, _log, new Func<bool>[] {
                () => { return _isConsentGiven != null;},
                () => { return (_transmissionConfigurationRequestHandler != null); }
                });
            _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);
        }

        /// <summary>
        /// This event will be raised when the PluginStart event is triggered from DCF
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // provide handler for transmission configuration requests
            var handler = e.ChangedPlugins.OfType<TransmissionConfigurationRequestHandler>().SingleOrDefault();
            // Batches without a Transmission handler are ignored; SingleOrDefault throws if a
            // batch holds more than one.
            if (handler == null) return;
            // The first handler captured is kept; later ones are not stored.
            if (_transmissionConfigurationRequestHandler == null)
            {
                _transmissionConfigurationRequestHandler = handler;
            }

            // Either this event or InitializeAsync may complete the second condition, so both
            // check the conditions and signal.
            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport!.SignalInitialization();
            }
        }

        public ConfigurationManager(IAgent agent)
            : this(
                agent,
                persistentStore: null,
                log: null
            )
        {}

        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo()
            {
                PluginName = Name,
                PluginGuid = RENLABEXPluginORCHID.Guid,
                PluginVersion = "3.1.3.8174",
                PluginDescription = Description,
                PluginEnabled = true,
                PluginApiVersion = "3.1.3.8174",
            };
        }

        public void OnStartPlugin()
        {
            using var dexScope = DebugEx.TraceEntryAndExit();
            // Start the initialization, fire-and-forget as its happens on first use
            _ = InitializeAsync().ConfigureAwait(false);
        }

        public void OnStopPlugin()
        {
            using var dexScope = DebugEx.TraceEntryAndExit();
            // Stopping the plugin disposes it, which releases the consent helper and its
            // subscriptions.
            Dispose();
        }

        /// <summary>
        /// To get notified when the initialization state changes.
        /// </summary>
        public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

        public async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
            => await _notificationSupport.GetCurrentInitializationStateAsync().ConfigureAwait(false);

        /// <summary>
        /// Runs without a cancellation token, so it completes only after the consent helper's
        /// availability wait ends.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                var consentResponse = await _consentHelper.GetCurrentConsentAsync(CancellationToken.None).ConfigureAwait(false);
                _isConsentGiven = consentResponse;
            }
            catch (Exception ex)
            {
                // A failed lookup counts as refused until a consent change event reports otherwise.
                _log?.Error(ex);
                // Writes 0 only if the value is still -1, so a value already set by
                // TelemetryConsentChanged is not overwritten.
                Interlocked.CompareExchange(ref _isConsentGivenValue, 0, -1);
            }

            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport!.SignalInitialization();
            }
        }

        /// <summary>
        /// Updates the cached consent whenever the consent plugin reports a change, so later
        /// transmission checks see the new value.
        /// </summary>
        void TelemetryConsentChanged(object? e, bool currentConsent)
        {
            _isConsentGiven = currentConsent;
        }

        /// <summary>
        /// Only flag configuration is handled; this and the next two entry points always throw
        /// NotSupportedException.
        /// </summary>
        public Task ApplyCoreConfiguration(ClientAppId appId, string jsonConfiguration, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task ApplyAppConfiguration(ClientAppId appId, string jsonConfiguration, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task ApplyITProConfiguration(ClientAppId appId, string jsonConfiguration, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts only SupportAssist and waits for initialization before reading keys under
        /// Profile:Orchestrator; a key that is absent or empty is left untouched. Example:
        /// {"Profile":{"Orchestrator":{"MidnightTransmission":"Enabled"}}} sets the midnight flag
        /// to true, stores 1 and leaves the realtime flag and the privacy mode unchanged.
        /// </summary>
        public async Task ApplyFlagConfiguration(ClientAppId appId, string jsonConfiguration, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(appId);

            try
            {
                if (appId != _supportAssistAppId)
                {
                    var unsupportedAppMessage =
                        $"The {appId} sub-agent is not supported as an RENLABEX Configuration Request Handler consumer.";
                    _log?.Error(unsupportedAppMessage);
                    throw new UnsupportedAppException(unsupportedAppMessage);
                }

                await _notificationSupport!.WaitForStartAsync(cancellationToken);

                using var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonConfiguration));
                // Microsoft configuration uses ':' as the section separator, so this selects the
                // Orchestrator object nested inside Profile.
                var configSection = new ConfigurationBuilder().AddJsonStream(stream).Build().GetSection("Profile:Orchestrator");

                // Handle Midnight Transmission
                if (!string.IsNullOrEmpty(configSection[MidnightTransmission]))
                {
                    // A value other than Enabled or Disabled, in any case, gives null. That sets
                    // the in-memory flag to null but skips persisting, so the stored value comes
                    // back after a restart.
                    _midnightTransmissionEnabled = IsEnabled(configSection[MidnightTransmission]!);
                    if (_midnightTransmissionEnabled != null)
                    {
                        SaveTransmissionFlags(MidnightTransmission, _midnightTransmissionEnabled);
                    }
                }

                // Handle Realtime Transmission
                if (!string.IsNullOrEmpty(configSection[RealtimeTransmission]))
                {
                    _realtimeTransmissionEnabled = IsEnabled(configSection[RealtimeTransmission]!);
                    if (_realtimeTransmissionEnabled != null)
                    {
                        SaveTransmissionFlags(RealtimeTransmission, _realtimeTransmissionEnabled);
                    }
                }

                // Handle PrivacyMode
                if (!string.IsNullOrEmpty(configSection[PrivacyModeKey]))
                {
                    var privacyMode = configSection[PrivacyModeKey];
                    if (privacyMode != null) SavePrivacyMode(appId, privacyMode);
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                // Rethrows after logging, so the caller still sees UnsupportedAppException,
                // cancellation or parsing errors.
                throw;
            }
        }

        private void SaveTransmissionFlags(string keyName, bool? flagValue)
        {
            _log?.Info($"Saving flags value into Persistent Store:{keyName} {flagValue}");
            // Locks on the store object so that saves and the constructor's load do not
            // interleave.
            lock (_persistentStore)
            {
                SaveFlag(keyName, flagValue);
            }

            return;

            void SaveFlag(string key, bool? flagValue)
            {
                try
                {
                    // A null flag writes nothing and leaves any earlier stored value in place.
                    if (!flagValue.HasValue)
                        return;

                    if (_persistentStore.ContainsKey(key))
                    {
                        _persistentStore.Remove(key);
                    }
                    // Stored as 1 or 0 so that LoadTransmissionFlags can read it back as an int.
                    _persistentStore.SetValue(key, flagValue is true ? 1 : 0);
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so the in-memory flag can differ from the
                    // stored one until the next successful save.
                    _log?.Error($"\"{ex.Message}\" in SaveFlag").Debug(ex, $"key({key ?? "null"}) flagValue({flagValue})");
                }
            }
        }

        private void LoadTransmissionFlags()
        {
            lock (_persistentStore)
            {
                _midnightTransmissionEnabled = IsEnabled(MidnightTransmission);
                _realtimeTransmissionEnabled = IsEnabled(RealtimeTransmission);
            }

            _log?.Trace($"Flags value loaded from Persistent Store: _midnightTransmissionEnabled({_midnightTransmissionEnabled}) _realtimeTransmissionEnabled({_realtimeTransmissionEnabled})");

            return;

            // This local function takes precedence over the static IsEnabled inside this method.
            // It reads an int from the store, where any non-zero value means enabled and a missing
            // key means null.
            bool? IsEnabled(string key)
            {
                var (keyFound, keyValue) = _persistentStore.TryGetValue<int>(key);

                if (!keyFound)
                {
                    return null;
                }

                return keyValue != 0;
            }
        }

        /// <summary>
        /// Maps Enabled to true and Disabled to false, ignoring case; null, empty or any other text
        /// gives null. The PrivacyModeDisabled constant doubles as the Disabled literal.
        /// </summary>
        static bool? IsEnabled(string? enabledOrDisabled)
        {
            if (string.Equals(enabledOrDisabled,"Enabled",StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if (string.Equals(enabledOrDisabled,PrivacyModeDisabled,StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return null;
        }

        public async Task<bool> IsMidnightTransmissionEnabledAsync(CancellationToken ct)
        {
            // Passes the flag field's value as it is at call time.
            return await IsTransmissionEnabledAsync(MidnightTransmission, _midnightTransmissionEnabled, ct).ConfigureAwait(false);
        }

        public async Task<bool> IsRealtimeTransmissionEnabledAsync(CancellationToken ct)
        {
            return await IsTransmissionEnabledAsync(RealtimeTransmission, _realtimeTransmissionEnabled, ct).ConfigureAwait(false);
        }

        private async Task<bool> IsTransmissionEnabledAsync(string key, bool? flag, CancellationToken ct)
        {
            await _notificationSupport.WaitForStartAsync(ct).ConfigureAwait(false);

            // Queries consent here only if it is still unknown; a cached false is kept and not
            // queried again.
            _isConsentGiven ??= await _consentHelper.GetCurrentConsentAsync(ct).ConfigureAwait(false);

            // Consent is required in every case. After that, a registry override of Enabled or
            // Disabled wins, and otherwise the stored flag must be true. Example: consent given, a
            // registry RealtimeTransmission value of "Disabled" and a flag of true give false;
            // consent given, no registry value and a null flag also give false.
            return _isConsentGiven == true && (CheckForRegistryOverride(key) ?? flag == true);
        }

        /// <summary>
        /// Returns null, meaning no override, when the name is blank, the key or value is missing,
        /// the value is not a string, or reading throws.
        /// </summary>
        private bool? CheckForRegistryOverride(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return null;

            try
            {
                using var registryKey = Registry.LocalMachine.OpenSubKey(TransmissionConfigKey);
                return IsEnabled(registryKey?.GetValue(key) as string);
            }
            catch (Exception regEx)
            {
                _log?.Warning(@"Error occurred while checking registry override: " + regEx.Message);
                return null;
            }
        }

        /// <summary>
        /// Saves the privacy mode to the registry and notifies Transmission if the mode has changed.
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="privacyMode"></param>
        private void SavePrivacyMode(ClientAppId appId, string privacyMode)
        {
            // AnonymizeAtCollection and any other non-blank unrecognized text are logged and
            // ignored here, although GetPrivacyModeValue can map AnonymizeAtCollection.
            if (privacyMode is null || IsValidPrivacyMode(privacyMode) is false)
            {
                _log?.Info(@"Invalid privacy mode received: " + privacyMode);
                return;
            }

            // Get current privacy mode from registry
            var currentPrivacyMode = GetCurrentPrivacyMode();

            // Convert new privacy mode value
            var newPrivacyModeValue = GetPrivacyModeValue(privacyMode);

            // Only proceed if the privacy mode has changed
            if (currentPrivacyMode == newPrivacyModeValue)
            {
                _log?.Trace($@"Privacy mode is unchanged: {privacyMode}");
                return;
            }

            _log?.Info($@"Privacy mode has changed: {privacyMode}");

            try
            {
                using var registryKey = Registry.LocalMachine.CreateSubKey(OrchestratorConfigKey, true);
                // Written as a DWORD so that the int pattern in GetCurrentPrivacyMode matches on
                // the next read.
                registryKey?.SetValue(PrivacyModeKey, newPrivacyModeValue, RegistryValueKind.DWord);

                // Notify Transmission
                UpdateTransmissionPrivacyMode(newPrivacyModeValue == 1 ? TransmissionPrivacyMode.AnonymizeAtTransmission : TransmissionPrivacyMode.Disabled);

                _log?.Info($@"Privacy mode updated successfully in registry: {newPrivacyModeValue}");
            }
            catch (Exception ex)
            {
                _log?.Warning(@"Error occurred while saving privacy mode in registry: " + ex.Message);
            }
        }

        private void UpdateTransmissionPrivacyMode(TransmissionPrivacyMode privacyMode)
        {
            // The handler call runs on the thread pool and this thread blocks until it finishes. A
            // missing handler or a failed call is only traced.
            Task.Run(async () =>
            {
                if (_transmissionConfigurationRequestHandler is null) return;
                try
                {
                    await _transmissionConfigurationRequestHandler.SetTransmissionPrivacyModeAsync(privacyMode, CancellationToken.None)
                        .ConfigureAwait(false);
                    _log?.Trace($"Privacy Mode updated for Transmission : {privacyMode}");
                }
                catch (Exception ex)
                {
                    _log?.Trace(@"Exception while trying to find plugin for Transmission Configuration : " + ex.Message);
                }
            }).Wait(); // Spinning a task as the plugin start event is blocking
        }

        /// <summary>
        /// Reads the current privacy mode from the registry
        /// </summary>
        /// <returns></returns>
        private int? GetCurrentPrivacyMode()
        {
            const int defaultMode = (int)PrivacyModes.Disabled;
            try
            {
                using var registryKey = Registry.LocalMachine.OpenSubKey(OrchestratorConfigKey, true);
                // A missing key or a non-int value reads as Disabled (0); only an exception gives
                // null.
                return registryKey?.GetValue(PrivacyModeKey) is int mode ? mode : defaultMode;
            }
            catch (Exception ex)
            {
                _log?.Warning(@"Error occurred while reading privacy mode from registry: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Check if the privacy mode is valid
        /// </summary>
        /// <param name="privacyMode"></param>
        /// <returns></returns>
        private static bool? IsValidPrivacyMode(string? privacyMode)
        {
            // Blank input gives null rather than false.
            return string.IsNullOrWhiteSpace(privacyMode)
                ? null : privacyMode.Equals(PrivacyModeAnonymizeAtTransmission, StringComparison.OrdinalIgnoreCase) ||
                         privacyMode.Equals(PrivacyModeDisabled, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Convert privacy mode to integer value.
        /// </summary>
        /// <param name="privacyMode"></param>
        /// <returns></returns>
        private static int GetPrivacyModeValue(string? privacyMode) =>
        privacyMode switch
        {
            _ when string.Equals(privacyMode, PrivacyModeAnonymizeAtTransmission, StringComparison.OrdinalIgnoreCase) => (int)PrivacyModes.AnonymizeAtTransmission,
            _ when string.Equals(privacyMode, PrivacyModeDisabled, StringComparison.OrdinalIgnoreCase) => (int)PrivacyModes.Disabled,
            _ when string.Equals(privacyMode, PrivacyModeAnonymizeAtCollection, StringComparison.OrdinalIgnoreCase) => (int)PrivacyModes.AnonymizeAtCollection,
            _ => throw new ArgumentException("Invalid value", nameof(privacyMode))
        };

        #region IADisposable

        /// <summary>
        /// Used to indicate that the object has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; } = false;

        protected virtual void Dispose(bool disposing)
        {
            // Runs once; later calls, or a call with disposing false, do nothing.
            if (IsDisposed || !disposing)
                return;

            // Unsubscribes before disposing the helper so that no change reaches this object
            // afterwards.
            _consentHelper.TelemetryConsentChanged -= TelemetryConsentChanged;
            _consentHelper.Dispose();
            IsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion IADisposable
    }
}
