/*
 * Derives a few global device properties (form factor, manufacturer, service tag, modern-standby
 * ACPI state and power state) from collected datatypes and publishes them to subscribers. At
 * construction, reflection over the class's own methods builds a map from datatype id to the
 * methods marked with PropertyParserAttribute. When the plugin manager reports started plugins,
 * the class picks up a data manager and a collection manager. Once the data manager is
 * initialized, it subscribes once per datatype and item id; when the collection manager reports a
 * datatype as newly discovered, it triggers a one-time collection. Both paths end in
 * OnDatatypeAvailable, which runs the parsers, raises PropertyUpdateEvent with a JSON value and
 * its runtime type, and caches the latest value per property behind a semaphore for
 * GetInitialValueAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Torritix.TechHub.Plugins {
    /// <summary>
    ///     System Globals Support plugin is responsible for collecting
    ///     the initial values of all System Globals and subscribes
    ///     to the datatypes that may affect global state going forward.
    /// </summary>
    [DtpPlugin(id: "{02c60b20-a052-4f44-b9a8-c0c42a18253f}", name: "System Globals Support Plugin", description: "Alert subscribers of changes in global state")]
    [PluginRequires(Id = "{2f2b6c6b-b306-4a6c-933a-71ac7ae1db30}", Version = "3.1.3.8174", AllowDynamicResolving = true)]
    [PluginRequires(Id = "{a7036587-de7b-46a5-a946-647c1916408d}", Version = "3.1.3.8174", AllowDynamicResolving = true)]
    [PublishedInterface(typeof(ISystemGlobalsProvider))]
    [DependencyKnownTypes(typeof(ICollectionManager), typeof(IDataManager))]
    public class SystemGlobalsSupport : DebugExProperty, IAgentPlugin, IFrameworkPlugin, ISystemGlobalsProvider, IInitializationNotificationSupport {
        private const string Id = "{02c60b20-a052-4f44-b9a8-c0c42a18253f}";
        private const string Name = "System Globals Support Plugin";

        /// <summary>
        ///     Log id.
        /// </summary>
        public const string LogId = "SystGlob";

        private const string Description = "Alert subscribers of changes in global state";
        /// <summary>
        /// Built once for the type from the constants above and handed out unchanged by
        /// GetAgentPluginInfo.
        /// </summary>
        private static readonly AgentPluginInfo AgentPluginInfo = new() {
            PluginName = Name,
            PluginGuid = new Guid(Id), PluginVersion = "3.1.3.8174", PluginApiVersion = "3.1.3.8174",
            PluginDescription = Description, PluginEnabled = true
        };

        /// <summary>
        /// Identifies this plugin as the caller in every SubscribeToDatatypeAsync and
        /// CollectDatatypeUsingDefaultAgeAsync request it makes.
        /// </summary>
        private readonly ClientAppId _systemGlobalsAppId = new("{91d84f5b-1691-459d-817e-7ddc311a9d05}");

        private readonly IAgent _agent;

        /// <summary>
        /// Chassis types reported as Desktop by the form-factor parser. UnknownChassisType is in
        /// this list, so an unknown chassis maps to Desktop without the fallback warning.
        /// </summary>
        private readonly List<SystemInformation.Types.SystemChassisType> _desktopChassisTypes =
            [SystemInformation.Types.SystemChassisType.AdvancedTca, SystemInformation.Types.SystemChassisType.Blade, SystemInformation.Types.SystemChassisType.BladeEnclosure, SystemInformation.Types.SystemChassisType.BusExpansionChassis, SystemInformation.Types.SystemChassisType.ChassisTypeReservedId, SystemInformation.Types.SystemChassisType.CompactPci, SystemInformation.Types.SystemChassisType.Desktop, SystemInformation.Types.SystemChassisType.ExpansionChassis, SystemInformation.Types.SystemChassisType.LowProfileDesktop, SystemInformation.Types.SystemChassisType.LunchBox, SystemInformation.Types.SystemChassisType.MainServerChassis, SystemInformation.Types.SystemChassisType.MiniTower, SystemInformation.Types.SystemChassisType.MultiSystemChassis, SystemInformation.Types.SystemChassisType.OtherChassisType, SystemInformation.Types.SystemChassisType.PeripheralChassis, SystemInformation.Types.SystemChassisType.PizzaBox, SystemInformation.Types.SystemChassisType.RackMountChassis, SystemInformation.Types.SystemChassisType.SealedCasePc, SystemInformation.Types.SystemChassisType.SpaceSaving, SystemInformation.Types.SystemChassisType.SubChassis, SystemInformation.Types.SystemChassisType.Tower, SystemInformation.Types.SystemChassisType.IoTgateway, SystemInformation.Types.SystemChassisType.EmbeddedPc, SystemInformation.Types.SystemChassisType.MiniPc, SystemInformation.Types.SystemChassisType.StickPc,
                SystemInformation.Types.SystemChassisType.UnknownChassisType];

        /// <summary>
        /// Chassis types reported as Laptop. The form-factor parser checks this list before the
        /// desktop list, and it checks AllInOne before either.
        /// </summary>
        private readonly List<SystemInformation.Types.SystemChassisType> _laptopChassisTypes = [SystemInformation.Types.SystemChassisType.Convertible, SystemInformation.Types.SystemChassisType.Detachable, SystemInformation.Types.SystemChassisType.DockingStation, SystemInformation.Types.SystemChassisType.HandHeld, SystemInformation.Types.SystemChassisType.Laptop, SystemInformation.Types.SystemChassisType.Notebook, SystemInformation.Types.SystemChassisType.Portable, SystemInformation.Types.SystemChassisType.SubNotebook, SystemInformation.Types.SystemChassisType.Tablet];

        /// <summary>
        /// Filled only by the constructor and keyed by the datatype id read from each parser's
        /// metadata. With the five parsers below, it holds three keys, and the SystemInformation
        /// key lists three configs that share item id "System".
        /// </summary>
        private readonly Dictionary<DatatypeId, List<PropertyConfig>> _parserMap = new();
        /// <summary>
        /// A single-slot semaphore that guards _initialValues and _initialValueTriggered wherever
        /// this class writes them from event callbacks. It is not reentrant, so code holding it
        /// must not call OnDatatypeAvailable.
        /// </summary>
        private readonly SemaphoreSlim _initialValuesAccess = new(1, 1);
        /// <summary>
        /// Holds the JSON text and runtime type per property. Every later update overwrites the
        /// entry, so it holds the most recently extracted value, not only the first.
        /// </summary>
        private readonly Dictionary<GlobalProperty, (string, Type)> _initialValues = new();
        /// <summary>
        /// Marks properties whose value has been seen or whose initial collection has already been
        /// requested. OnDatatypeStateChanged reads it to avoid collecting the same property twice.
        /// </summary>
        private readonly Dictionary<GlobalProperty, bool> _initialValueTriggered = new();

        private InitializationState _initializationState = InitializationState.NotInitialized;
        /// <summary>
        /// Holds one entry per datatype id. A second subscription for the same datatype under
        /// another item id is logged rather than stored.
        /// </summary>
        private Dictionary<DatatypeId, IMarshalableDisposable> _subscriptions = new();
        /// <summary>
        /// Supplies the token for semaphore waits, collections and subscriptions. OnStopPlugin
        /// cancels it, which ends any wait that is still pending.
        /// </summary>
        private CancellationTokenSource _cts = new();
        private readonly IDtpLog _log;

        private bool _dataManagerInitialized = false;
        private IDataManager _dataManager;

        private bool _collectionManagerInitialized = false;
        private ICollectionManager _collectionManager;

        public event EventHandler<PropertyUpdateEventArgs> PropertyUpdateEvent;

        /// <summary>
        /// Wires up plugin discovery and builds the parser map. It does no subscribing itself; that
        /// waits for the data manager to report Initialized.
        /// </summary>
        public SystemGlobalsSupport(IAgent agent) {
            _agent = agent;
            _log = DtpLog.Create(LogId);

            // Both handlers run on every PluginsStarted notification. Each looks only at the
            // plugins that changed in that batch and ignores batches without its interface.
            _agent.PluginManager.PluginsStarted += (s, e) => {
                OnDataManagerStarted(s, e);
                OnCollectionManagerStarted(s, e);
            };

            try {
                // Scans public and non-public instance methods, pairs each with its
                // PropertyParserAttribute, and keeps only the methods that carry one.
                var mappings = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                           .Select(m => (m, (PropertyParserAttribute)m.GetCustomAttribute(typeof(PropertyParserAttribute))))
                                           .Where(p => p.Item2 is not null);
                foreach ((MethodInfo x, PropertyParserAttribute attr) in mappings) {
                    // Every parsed property must have a declared value type in
                    // SupportedProperties. Otherwise the exception stops the scan, and the catch
                    // below leaves the map with only the parsers added so far.
                    if (!SupportedProperties.PropertyTypes.TryGetValue(attr.Property, out var localType))
                        throw new DtpException($"{nameof(ISystemGlobalsProvider)} does not contain a type mapping for {attr.Property}");

                    // Creates a throwaway instance of the attribute's datatype type only to read
                    // its DatatypeId from metadata. The type therefore needs a public
                    // parameterless constructor and must implement the metadata provider
                    // interface.
                    var datatypeId = (Activator.CreateInstance(attr.DatatypeType) as IMetadataProvider<ICollectionDatatypeMetadata>)!.Metadata.DatatypeId;
                    if (!_parserMap.ContainsKey(datatypeId))
                        _parserMap.Add(datatypeId, []);

                    _parserMap[datatypeId].Add(new PropertyConfig(attr.Property, x, attr.ItemId));
                }
            } catch (Exception ex) {
                // Construction never fails here. A bad mapping is logged, and the plugin continues
                // with a partial or empty parser map.
                _log.Error("Failed to initialize SystemGlobalsSupport").Debug(ex);
            }
        }

        #region IAgentPlugin

        [PublicAPI]
        public AgentPluginInfo GetAgentPluginInfo() {
            return AgentPluginInfo;
        }

        [PublicAPI]
        public void OnStartPlugin() {
            _log.Trace("Started SystemGlobalsSupport.");
        }

        [PublicAPI]
        public void OnStopPlugin() {
            // The disposable logs the exit trace when the method leaves, including after the
            // cancellation below.
            using var _ = new Disposable(() => _log.Trace("Exiting OnStopPlugin"));
            _log.Trace("Entering OnStopPlugin");

            // Disposes each stored subscription separately, so one that throws is logged and the
            // rest are still released.
            foreach (var sub in _subscriptions) {
                try {
                    sub.Value.Dispose();
                } catch (Exception ex) {
                    _log.Warning(ex, $"Subscription of DatatypeId: {sub.Key} threw while disposing.");
                }
            }

            _subscriptions.Clear();
            // Cancelling before Dispose signals pending semaphore waits and collection calls that
            // use this token. The source is then released and dropped.
            _cts.Cancel();
            _cts.Dispose();
            _cts = null;
        }

        #endregion

        #region ISystemGlobalsProvider

        public async Task<(string, Type)> GetInitialValueAsync(GlobalProperty property, CancellationToken ct) {
            // Waits for the shared lock, honoring the caller's token, so the read never overlaps a
            // write from OnDatatypeAvailable.
            using var _ = await _initialValuesAccess.DisposableWaitAsync(ct);

            // Nothing is waited for or collected here. A property that no parser has produced yet
            // raises InvalidOperationException instead of returning a default.
            if (!_initialValues.TryGetValue(property, out var result)) {
                throw new InvalidOperationException($"Property {property} has not been collected yet");
            }

            return result;
        }

        /// <summary>
        /// The single sink for both subscription updates and collection results. It extracts every
        /// property mapped to the datatype and publishes each one separately.
        /// </summary>
        private void OnDatatypeAvailable(object sender, DatatypeStreamingArg e) {
            try {
                _log.Verbose($"Start extracting properties for Datatype {e.DatatypeId}");

                var properties = ExtractProperties(e.DatatypeId, e.Data);
                foreach ((GlobalProperty p, object s) in properties) {
                    try {
                        _log.Verbose($"Raising event for {p} with value {s}");

                        // Serializes the boxed parser result, for example an enum value or a bool.
                        // The runtime type is kept alongside so subscribers can deserialize it
                        // back into the same type.
                        var serialized = JsonConvert.SerializeObject(s);
                        var type = s.GetType();

                        // Subscribers are notified before the cache is updated. A subscriber that
                        // calls GetInitialValueAsync from inside this event can still see the
                        // previous value, or a missing-value exception.
                        PropertyUpdateEvent.SafeInvoke(this, new PropertyUpdateEventArgs(p, serialized, type));

                        // The lock is taken after the event, and it is taken with the plugin's
                        // token rather than a caller's. A failure here is caught per property, so
                        // the other properties are still published.
                        using (_initialValuesAccess.DisposableWait(_cts.Token)) {
                            // Records the first sighting only. An entry that already exists, even
                            // one set to false, is left as it is.
                            if (!_initialValueTriggered.ContainsKey(p)) {
                                _initialValueTriggered[p] = true;
                            }

                            _initialValues[p] = (serialized, type);
                        }
                    } catch (Exception ex) {
                        _log.Error("Failed to raise a property update event").Debug(ex, $"for property {p} with value {s}");
                    }
                }
            } catch (Exception ex) {
                // Catches errors in extraction itself, for example while enumerating the data.
                // Per-property errors are handled by the inner catch.
                _log.Error("Failed to extract properties").Debug(ex, $"Failure extracting properties and raising event for {e.DatatypeId}");
            }
        }

        /// <summary>
        ///     Extract system global properties from an event arg using the
        ///     mappings that were discovered while reflecting over this class.
        /// </summary>
        private List<(GlobalProperty, object)> ExtractProperties(DatatypeId datatypeId, IEnumerable<IDatatypeItem> data) {
            // An empty list is returned both when no parsers exist for the datatype and when no
            // parser yields a value.
            var result = new List<(GlobalProperty, object)>();

            if (!_parserMap.TryGetValue(datatypeId, out var configs)) {
                _log.Warning(datatypeId, "No Property Parsers defined.");
                return result;
            }

            // The PropertyConfig record deconstructs into property, parser method and item id.
            // Several configs can point at the same item, as the three SystemInformation parsers
            // all point at "System".
            foreach ((GlobalProperty p, MethodInfo parser, ItemId itemId) in configs) {
                // Only the first item with the configured id is parsed. Items with other ids in
                // the same batch are ignored for this property.
                var datatypeItem = data.Where(x => x.ItemId == itemId).FirstOrDefault();
                if (datatypeItem is null) {
                    _log.Warning($"Expected item id {itemId} not found");
                    continue;
                }

                // Calls the private parser through reflection with this instance and the single
                // datatype item. A null result is treated as "no value" and left out.
                var property = parser.SafeInvoke(this, _log, [datatypeItem]);
                if (property is not null) {
                    result.Add((p, property));
                }
            }

            return result;
        }

        /// <summary>
        /// Adapts the data manager's observer callbacks to OnDatatypeAvailable. Completion and
        /// error notifications are ignored, so a stream that ends or faults just stops producing
        /// updates.
        /// </summary>
        private class SystemGlobalsObserver : IObserver<DatatypeStreamingArg> {
            private SystemGlobalsSupport _systemGlobalsSupport;

            public SystemGlobalsObserver(SystemGlobalsSupport systemGlobalsSupport) {
                _systemGlobalsSupport = systemGlobalsSupport;
            }

            public void OnCompleted() {
            }

            public void OnError(Exception error) {
            }

            public void OnNext(DatatypeStreamingArg value) {
                _systemGlobalsSupport.OnDatatypeAvailable(this, value);
            }
        }

        /// <summary>
        ///     Decorate a method as a parser for a global property, so it can be discovered
        ///     and subscribed to when the plugin is started.
        /// </summary>
        /// <param name="property">The property parsed from a datatype.</param>
        /// <param name="datatypeType">The datatype that can be parsed and contains the property.</param>
        /// <param name="itemId">The specific itemId to subscribe to.</param>
        [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
        private class PropertyParserAttribute : Attribute {
            public GlobalProperty Property { get; init; }
            public Type DatatypeType { get; init; }
            public ItemId ItemId { get; init; }

            /// <summary>
            /// The item id is mandatory, because subscriptions and item lookup are done per item.
            /// An empty or null id fails when the attribute is constructed.
            /// </summary>
            public PropertyParserAttribute(GlobalProperty property, Type datatypeType, [NotNull] string itemId) {
                if (string.IsNullOrEmpty(itemId)) {
                    throw new ArgumentException("A property must select a specific itemId for updates", nameof(itemId));
                }

                Property = property.Validate();
                DatatypeType = datatypeType;
                ItemId = new ItemId(itemId);
            }
        }

        /// <summary>
        /// The positional record lets the foreach loops deconstruct each config directly into its
        /// three parts.
        /// </summary>
        private record PropertyConfig(GlobalProperty Property, MethodInfo Parser, ItemId itemId) { }

        #region SystemInformation Parsers

        [PropertyParser(property: GlobalProperty.FormFactor, datatypeType: typeof(SystemInformation), itemId: "System")]
        private object ParseSystemInformationForFormFactor(IDatatypeItem data) {
            var info = SystemInformation.Parser.ParseFrom(data.SerializedBlob);
            if (SystemInformation.Types.SystemChassisType.AllInOne == info.ChassisType) {
                return FormFactor.AllInOne;
            }

            if (_laptopChassisTypes.Contains(info.ChassisType)) {
                return FormFactor.Laptop;
            }

            if (_desktopChassisTypes.Contains(info.ChassisType)) {
                return FormFactor.Desktop;
            }

            _log.Warning($"Unknown chassis type {info.ChassisType} - Treating it as {FormFactor.Desktop}");
            return FormFactor.Desktop;
        }

        [PropertyParser(property: GlobalProperty.Manufacturer, datatypeType: typeof(SystemInformation), itemId: "System")]
        private object ParseSystemInformationForManufacturer(IDatatypeItem data) {
            // Upper-cases the manufacturer string so the prefix tests ignore case. For example, a
            // value starting with the first prefix in any casing maps to the first enum value.
            var manufacturer = SystemInformation.Parser.ParseFrom(data.SerializedBlob).Manufacturer.ToUpper();
            if (manufacturer.StartsWith("TORRITIX")) {
                return Manufacturer.Torritix;
            }

            if (manufacturer.StartsWith("CYBEREL")) {
                return Manufacturer.Alienware;
            }

            // Any manufacturer string matching neither prefix, including an empty one, falls
            // through to this value.
            return Manufacturer.NonTorritix;
        }

        [PropertyParser(property: GlobalProperty.ServiceTag, datatypeType: typeof(SystemInformation), itemId: "System")]
        private object ParseSystemInformationForServiceTag(IDatatypeItem data) {
            // Returns the service tag string as decoded, with no normalization.
            return SystemInformation.Parser.ParseFrom(data.SerializedBlob).ServiceTag;
        }

        #endregion

        #region ModernStandbySupportStatus Parsers

        [PropertyParser(property: GlobalProperty.MsbAcpiEnabled, datatypeType: typeof(ModernStandbySupportStatus), itemId: "MsbAcpiEnabled")]
        private object ParseSystemInformationForMsbAcpiState(IDatatypeItem data) {
            // Reads the modern-standby ACPI flag from its own item, "MsbAcpiEnabled", of the
            // ModernStandbySupportStatus datatype.
            return ModernStandbySupportStatus.Parser.ParseFrom(data.SerializedBlob).MsbAcpiEnabled;
        }

        #endregion

        #region PowerData Parsers

        [PropertyParser(property: GlobalProperty.PowerState, datatypeType: typeof(PowerSource), itemId: "AdapterPlug")]
        private object ParsePowerSourceForPowerState(IDatatypeItem data) {
            // Returns the raw power state of the "AdapterPlug" item. Subscribers receive it
            // serialized with its enum type.
            return PowerSource.Parser.ParseFrom(data.SerializedBlob).State;
        }

        #endregion

        #endregion

        #region IInitializationNotificationSupport

        public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

        /// <inheritdoc />
        public async ValueTask<InitializationState> GetCurrentInitializationStateAsync() {
            // Reports the field as it is at the moment of the call. It only becomes Initialized at
            // the end of SubscribeToDatatypesAsync.
            return await ValueTask.FromResult(_initializationState);
        }

        #endregion

        private void OnDataManagerStarted(object sender, PluginsStartedEventArgs e) {
            // Takes the first IDataManager among the plugins in this batch. A later batch that
            // contains one replaces the stored reference.
            var dataManager = e.ChangedPlugins.FirstOrDefault(o => o is IDataManager) as IDataManager;
            if (dataManager is null) {
                // The warning appears only while no data manager has been found at all, so later
                // batches without one stay quiet.
                if (_dataManager is null) {
                    _log.Warning("No IDataManager plugins found yet");
                }

                return;
            }

            _dataManager = dataManager;
            _log.Debug("SystemGlobalsSupport: Found data manager!");

            // Runs on the thread pool so the PluginsStarted handler returns at once. Checking the
            // current state after attaching the handler covers a manager that was already
            // initialized before the handler existed.
            _ = Task.Run(async () => {
                _dataManager.InitializationStateNotification += (s, isn) => OnDataManagerInitialized(isn.CurrentState);
                if (await _dataManager.GetCurrentInitializationStateAsync() == InitializationState.Initialized) {
                    OnDataManagerInitialized(InitializationState.Initialized);
                }
            });
        }

        /// <summary>
        /// Any state other than Initialized clears the flag and does nothing else.
        /// </summary>
        private void OnDataManagerInitialized(InitializationState state) {
            _dataManagerInitialized = state == InitializationState.Initialized;
            if (_dataManagerInitialized) {
                // Blocks the notifying thread until every subscription attempt has finished or the
                // plugin's token is cancelled.
                SubscribeToDatatypesAsync().Wait(_cts.Token);    
            }
        }

        private void OnCollectionManagerStarted(object sender, PluginsStartedEventArgs e) {
            // Picks the collection manager the same way as the data manager. It also attaches the
            // datatype-state handler straight away, before the collection manager reports
            // Initialized.
            var collectionManager = e.ChangedPlugins.FirstOrDefault(o => o is ICollectionManager) as ICollectionManager;
            if (collectionManager is null) {
                if (_collectionManager is null) {
                    _log.Warning("No ICollectionManager plugins found yet");
                }

                return;
            }
            _collectionManager = collectionManager;
            _collectionManager.DatatypeStateChanged += OnDatatypeStateChanged;
            _log.Debug("SystemGlobalsSupport: Found collection manager!");

            _ = Task.Run(async () => {
                _collectionManager.InitializationStateNotification += (s, isn) => OnCollectionManagerInitialized(isn.CurrentState);
                if (await _collectionManager.GetCurrentInitializationStateAsync() == InitializationState.Initialized) {
                    OnCollectionManagerInitialized(InitializationState.Initialized);
                }
            });
        }

        private void OnCollectionManagerInitialized(InitializationState state) {
            // Only records the state. Nothing in OnDatatypeStateChanged waits for it before
            // collecting.
            _collectionManagerInitialized = state == InitializationState.Initialized;
        }

        /// <summary>
        /// Async void event handler, so every exception is caught and logged here rather than
        /// propagated to the collection manager.
        /// </summary>
        private async void OnDatatypeStateChanged(object sender, DatatypeStateChangedEventArgs e) {
            try {
                // Datatypes without any parser are ignored before any locking or collection work.
                if (!_parserMap.TryGetValue(e.DatatypeId, out var configs)) {
                    return;
                }

                // Acts only on a first discovery: the old state is invalid or unsupported, and the
                // new state is Discovered. Other transitions, such as Discovered to Discovered,
                // trigger nothing.
                if (!e.OldState.IsValid() || e.OldState is DatatypeState.NotSupported or DatatypeState.NotSupportedOnHardware) {
                    if (e.NewState == DatatypeState.Discovered) { 
                        //collect inventory and add to initial collection
                        foreach (var config in configs) {
                            // Per-config try, so a failed collection for one property does not
                            // stop the others.
                            try {
                                List<ICollectionDatatypeItem> collection = null;
                                using (await _initialValuesAccess.DisposableWaitAsync(_cts.Token)) {
                                    // The single & evaluates both sides. When the key is missing,
                                    // triggered is false, so only a property already marked true
                                    // is skipped.
                                    if (_initialValueTriggered.TryGetValue(config.Property, out var triggered) & triggered) {
                                        continue;
                                    }

                                    // Collects every item of the datatype while still holding the
                                    // lock, so a concurrent state change for the same property
                                    // waits and then sees it marked.
                                    collection = await _collectionManager.CollectDatatypeUsingDefaultAgeAsync(_systemGlobalsAppId, e.DatatypeId, ItemId.All, _cts.Token); 
                                    // Marks only the config's own property. The
                                    // OnDatatypeAvailable calls below mark the others extracted
                                    // from the same data; for SystemInformation, the FormFactor
                                    // collection also marks Manufacturer and ServiceTag, so their
                                    // configs are skipped.
                                    _initialValueTriggered.Add(config.Property, true);
                                }

                                _log.Verbose(e.DatatypeId, $"Successfully triggered collecting initial value for {e.DatatypeId}");

                                // The returned collection can be directly used instead of the datatypeDiscovered event wait.
                                var itemGroups = collection?.GroupBy(x => x.ItemId, x => x, (ItemId, Items) => (ItemId, Items))
                                                ?? Enumerable.Empty<(ItemId, IEnumerable<ICollectionDatatypeItem>)>();
                                // Runs after the lock is released, because OnDatatypeAvailable
                                // takes the same non-reentrant semaphore and would block forever
                                // inside it. Each item id group is fed in as one streaming
                                // argument.
                                foreach (var item in itemGroups) {
                                    OnDatatypeAvailable(this, new DatatypeStreamingArg(e.DatatypeId, item.Item1, item.Item2));
                                }
                            } catch (Exception ex) {
                                _log.Error($"Failed to collect an initial value for {config.Property}: {ex}");
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                _log.Error($"An exception occurred while processing datatype state change for {e.DatatypeId}: {ex}");
            }
        }

        /// <summary>
        /// Subscribes once per distinct item id within each datatype. With the current parsers that
        /// is three subscriptions: "System", "MsbAcpiEnabled" and "AdapterPlug".
        /// </summary>
        private async Task SubscribeToDatatypesAsync() {
            try {
                foreach (var datatypeId in _parserMap.Keys) {
                    var subscribedItemIds = new List<ItemId>();
                    foreach ((GlobalProperty property, MethodInfo parser, ItemId itemId) in _parserMap[datatypeId]) {
                        // Skips item ids already subscribed for this datatype. For example, the
                        // second and third SystemInformation parsers reuse the "System"
                        // subscription.
                        if (subscribedItemIds.Any(x => x == itemId)) {
                            continue;
                        }

                        subscribedItemIds.Add(itemId);
                        try {
                            // Each subscription gets its own observer, and all of them route into
                            // the same OnDatatypeAvailable.
                            var observer = new SystemGlobalsObserver(this);

                            var sub = await _dataManager.SubscribeToDatatypeAsync(_systemGlobalsAppId, datatypeId, itemId, observer, _cts.Token);
                            if (!_subscriptions.TryAdd(datatypeId, sub)) {
                                _log.Info($"Subscription already exists for datatype: {datatypeId}");
                            }
                        } catch (Exception ex) {
                            // A failed subscription is logged and the loop moves on, leaving that
                            // property without live updates.
                            _log.Error("Failed to subscribe SystemGlobals to a datatype").Debug(ex, $"Failed datatype: {datatypeId} on itemId {itemId}");
                        }
                    }
                }
            } finally {
                // Runs whether or not the subscriptions succeeded. The plugin therefore reports
                // Initialized after any subscription attempt, including an empty parser map, and
                // notifies listeners once per run.
                _initializationState = InitializationState.Initialized;
                InitializationStateNotification?.Invoke(this, new(_initializationState));
            }
        }

        private async Task CollectInitialValuesWithRetryAsync() {
            const int numRetries = 5;
            for (int i = 0; i < numRetries; i++) {
                if (await CollectInitialValuesAsync()) break;
                _log.Trace($"Failed to collect initial values - retrying {i + 1}/{numRetries}");
                await Task.Delay(TimeSpan.FromSeconds(30));
            }
        }

        private async Task<bool> CollectInitialValuesAsync() {
            var collectionResult = new List<bool>();
            foreach (var datatypeId in _parserMap.Keys) {
                foreach ((GlobalProperty property, MethodInfo parser, ItemId itemId) in _parserMap[datatypeId]) {
                    try {
                        if (_initialValueTriggered.TryGetValue(property, out var result) & result) {
                            collectionResult.Add(true);
                            continue;
                        }

                        var collection = await _collectionManager.CollectDatatypeUsingDefaultAgeAsync(_systemGlobalsAppId, datatypeId, ItemId.All, _cts.Token);
                        collectionResult.Add(true);
                        _initialValueTriggered[property] = true;
                        _log.Verbose(datatypeId, $"Successfully triggered collection initial value for {datatypeId}");

                        var itemGroups = collection.GroupBy(x => x.ItemId, x => x, (ItemId, Items) => (ItemId, Items));
                        foreach (var item in itemGroups) {
                            OnDatatypeAvailable(this, new DatatypeStreamingArg(datatypeId, item.Item1, item.Item2));
                        }
                    } catch {
                        var msg = $@"Failed to collect initial value for {DatatypeNameResolver.GetName(datatypeId)} with item ""{itemId}"".";
                        _log.Debug(datatypeId, msg);
                        collectionResult.Add(false);
                        _initialValueTriggered[property] = false;
                    }
                }
            }

            return collectionResult.All(x => x);
        }
    }
}
