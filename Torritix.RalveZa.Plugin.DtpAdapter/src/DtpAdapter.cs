/*
 * Adapts an app-facing data collection contract onto a DTP proxy plugin, which is looked up
 * through the agent's plugin manager each time it is needed, and converts types and items in both
 * directions through DataConverter. Periodic collection requests from apps are stored per app and
 * data type and persisted as XML in a settings file that OnStart sets up. They are then merged per
 * data type into one proxy request that uses the latest end time and the shortest interval, but is
 * never faster than the proxy's minimum. Analytics requests and cancellations become collection
 * requests for the analytics' dependency types. Subscriptions are persisted the same way, and data
 * pushed to SubscriptionCallback is converted and passed to the IDtpCallback of each subscribed
 * plugin, resolved through the command router. Proxy calls block with .Result or .Wait(), and the
 * request and subscription lists are changed under their own locks by copying, editing and
 * assigning back, which rewrites the persisted XML.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using RalveZa.DthProxy.Interfaces.DtpProxy;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

using Torritix.Enterprise.Client.Framework.Contract;
using StampedDatatypeItem = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.StampedDatatypeItem;
using CpuDynamicData = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.CpuDynamicData;
using ThermalInfo = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.ThermalInfo;
using MemoryDynamicInfo = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.MemoryDynamicInfo;
using PhysicalDiskDynamicInfo = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.PhysicalDiskDynamicInfo;
using SmartDynamicInfo = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.SmartDynamicInfo;
using SmartNvmeInfo = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.SmartNvmeInfo;
using NvidiaGraphicDynamicInfo = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.NvidiaGraphicDynamicInfo;
using AmdGraphicDynamicInfo = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.AmdGraphicDynamicInfo;
using PowerSource = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.PowerSource;
using ServiceStatus = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.ServiceStatus;
using OSSystemPerf = Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.OSSystemPerf;


namespace RalveZa.Plugin.DtpAdapter
{
    /// <summary>
    /// SubscriptionCallback is the IDtpSubscriptionCallback member; the rest of the public surface
    /// implements the adapter contract used by apps.
    /// </summary>
    [PluginInfo("D6981AE8-ED7C-4B8A-B69E-0AA5C3A65116", "DtpAdapter", Version = "1.0", Description = "DtpAdapter Plugin.")]
    public sealed class DtpAdapter : Plugin<DtpAdapter>, Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.IDtpAdapter, IDtpSubscriptionCallback
    {
        private readonly ILog _Logger = LogManager.GetLogger(typeof(DtpAdapter));
        private readonly IAgent _Agent;
        private readonly DataConverter _DataConverter;
        /// <summary>
        /// One token source shared by every proxy call made in this class.
        /// </summary>
        private readonly CancellationTokenSource _Cts = new CancellationTokenSource();

        //Register path of the DTP Instrumentation and DTP Analytics
        private const string INSTRUMENTATION_EXEC_PATH_REGISTRY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\Torritix TechHub\AgentRegistration\{e651db2f-1d81-49fd-bdd1-de9a3e198cd1}\ExecutablePath";
        /// <summary>
        /// IsDtpInstalled checks both values in order, and each must name a file that exists before
        /// it returns true.
        /// </summary>
        private const string ANALYTICS_EXEC_PATH_REGISTRY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\Torritix TechHub\AgentRegistration\{3dc055d1-fb0e-4f35-8543-2afd8db9d160}\ExecutablePath";

        /// <summary>
        /// DTP Proxy, look up from plugin manager
        /// </summary>
        private IDtpProxy DtpProxy
        {
            // The lookup is not cached, so each access resolves the plugin again, and one method
            // may resolve it several times.
            get
            {
                IDtpProxy proxy = null;
                try
                {
                    proxy = _Agent.PluginManager.FindPluginByType<IDtpProxy>();
                    if (proxy == null)
                    {
                        _Logger.Error($"can not find dtp proxy plugin");
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Exception on getting dtp proxy plugin", ex);
                }
                // Null when the plugin is not found or the lookup throws; callers rely on ?. or an
                // explicit null check.
                return proxy;
            }
        }

        #region Periodic collection request aggregation
        /// <summary>
        /// Filled lazily by GetMinInterval and keyed by adapter data type; it is read and written
        /// without a lock.
        /// </summary>
        private readonly Dictionary<Type, TimeSpan> _MinIntervalCache = new Dictionary<Type, TimeSpan>();
        /// <summary>
        /// Used only when the merged interval for a type is 0, in place of zero seconds, and the
        /// value is still raised to the proxy minimum; e.g. CpuDynamicData with interval 0 gives 15
        /// s, or 30 s if the proxy reports a 30 s minimum.
        /// </summary>
        private static readonly Dictionary<Type, TimeSpan> _RecommendedIntervals = new Dictionary<Type, TimeSpan>
        {
            // Fast dynamic data samples
            {typeof(CpuDynamicData),        TimeSpan.FromSeconds(15) },
            {typeof(ThermalInfo),           TimeSpan.FromMinutes(3) },
            {typeof(MemoryDynamicInfo),     TimeSpan.FromSeconds(30) },

            // Slow dynamic data samples
            {typeof(PhysicalDiskDynamicInfo), TimeSpan.FromMinutes(1) },
            {typeof(SmartDynamicInfo),      TimeSpan.FromMinutes(5)},
            {typeof(SmartNvmeInfo),      TimeSpan.FromMinutes(5)},

            // GPU dynamic data samples
            {typeof(NvidiaGraphicDynamicInfo),     TimeSpan.FromSeconds(30)},
            {typeof(AmdGraphicDynamicInfo),     TimeSpan.FromSeconds(30)},

            {typeof(PowerSource),     TimeSpan.FromSeconds(15)},
            {typeof(ServiceStatus),       TimeSpan.FromSeconds(15)},
            {typeof(OSSystemPerf),       TimeSpan.FromSeconds(30)},
        };

        // Cache of analytics' dependencies
        private readonly Dictionary<Type, List<Type>> _AnalyticsDependenciesCache = new Dictionary<Type, List<Type>>();

        /// <summary>
        /// Serialises every read-modify-write of AppRequests in the request, cancel and aggregation
        /// paths.
        /// </summary>
        private readonly object _AppRequestLock = new object();
        /// <summary>
        /// Null means not loaded yet; the getter then fills it from the persisted XML.
        /// </summary>
        private List<AppPeriodicRequestInfo> _AppRequestsCache;
        private List<AppPeriodicRequestInfo> AppRequests
        {
            get
            {
                // Loads once; after that, only the setter replaces the cache.
                if (_AppRequestsCache == null)
                {
                    // Captured once, so every record is compared with the same instant.
                    var now = DateTimeOffset.Now;
                    try
                    {
                        // Each descendant of the root element becomes one record, and the stored
                        // type name is mapped back to the adapter type. Records whose toTime has
                        // passed are left out of the cache, but the persisted XML keeps them until
                        // the next assignment.
                        _AppRequestsCache = ParseXML(PersistentSettings.AppRequestRecords)
                                            .Descendants()
                                            .Select(x => new AppPeriodicRequestInfo(
                                                Guid.Parse(x.Attribute("appId").Value),
                                                _DataConverter.FindDataTypeMappingInfo(x.Attribute("dataType").Value).AdapterType,
                                                DateTimeOffset.Parse(x.Attribute("toTime").Value),
                                                Convert.ToUInt32(x.Attribute("intervalInSecs").Value)
                                            ))
                                            .Where(info => info.ToTime > now)
                                            .ToList();
                    }
                    catch (Exception ex)
                    {
                        // A single bad record, a missing attribute or unparsable XML discards
                        // every stored request, and the cache starts empty.
                        _Logger.Warn($"Exception on parsing request records in persist: {ex.Message}, reset request records");
                        _AppRequestsCache = new List<AppPeriodicRequestInfo>();
                    }
                }

                return _AppRequestsCache;
            }
            set
            {
                // Ignoring null leaves both the cache and the persisted XML untouched.
                if (value == null)
                {
                    return;
                }

                // The cache is replaced first and then the whole request list is written back. The
                // attribute names are the ones the getter reads, and dataType is the type's full
                // name, which the getter maps back through FindDataTypeMappingInfo.
                _AppRequestsCache = value;
                PersistentSettings.AppRequestRecords = new XElement("requests", value.Select(x =>
                    new XElement("request",
                        new XAttribute("appId", x.AppId.ToString()),
                        new XAttribute("dataType", x.DataType.ToString()),
                        new XAttribute("toTime", x.ToTime.ToString()),
                        new XAttribute("intervalInSecs", x.IntervalInSecs.ToString())
                    )
                )).ToString();
            }
        }

        #endregion

        #region App subscription
        private readonly object _AppSubscriptionLock = new object();
        private List<AppSubscriptionInfo> _AppSubscriptionCache;
        private List<AppSubscriptionInfo> AppSubscriptions
        {
            get
            {
                // Loaded lazily as with AppRequests, but with no expiry filter, because
                // subscriptions have no end time.
                if (_AppSubscriptionCache == null)
                {
                    try
                    {
                        // pluginType is read with Type.GetType from the assembly-qualified name
                        // the setter writes, so types from other assemblies can be found.
                        _AppSubscriptionCache = ParseXML(PersistentSettings.AppSubscriptionRecords)
                                            .Descendants()
                                            .Select(x => new AppSubscriptionInfo(
                                                Guid.Parse(x.Attribute("appId").Value),
                                                Type.GetType(x.Attribute("pluginType").Value),
                                                _DataConverter.FindDataTypeMappingInfo(x.Attribute("dataType").Value).AdapterType
                                            ))
                                            .ToList();
                    }
                    catch (Exception ex)
                    {
                        // Any bad record or unparsable XML drops all stored subscriptions.
                        _Logger.Warn($"Exception on parsing subscription records in persist: {ex.Message}, reset subscription records");
                        _AppSubscriptionCache = new List<AppSubscriptionInfo>();
                    }
                }

                return _AppSubscriptionCache;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                // Rewrites every subscription element from the list, so the persisted XML always
                // mirrors the cache after a set.
                _AppSubscriptionCache = value;
                PersistentSettings.AppSubscriptionRecords = new XElement("subscriptions", value.Select(x =>
                    new XElement("subscription",
                        new XAttribute("appId", x.AppId.ToString()),
                        new XAttribute("pluginType", x.PluginType.AssemblyQualifiedName),
                        new XAttribute("dataType", x.DataType.ToString())
                    )
                )).ToString();
            }
        }

        #endregion

        [ExcludeFromCodeCoverage]
        public DtpAdapter(IAgent agt) : base(agt)
        {
            _Agent = agt;
            _DataConverter = new DataConverter(_Logger);
        }

        /// <summary>
        /// Must run before any code reads PersistentSettings, because the request and subscription
        /// getters read it.
        /// </summary>
        protected override void OnStart()
        {
            SetupPersistSettingsFile();
        }

        /// <summary>
        /// Get min interval of given data type from proxy
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private TimeSpan GetMinInterval(Type dataType)
        {
            // On a miss, the type is mapped to its proxy type and the proxy is asked for its
            // minimum collection interval.
            if (!_MinIntervalCache.ContainsKey(dataType))
            {
                var proxyType = _DataConverter.FindDataTypeMappingInfo(dataType.ToString()).ProxyType;
                var proxy = DtpProxy;
                if (proxy == null)
                {
                    // Not cached, so a later call tries the proxy again. In aggregation this value
                    // makes the actual interval TimeSpan.MaxValue.
                    return TimeSpan.MaxValue;
                }

                // Blocks until the proxy answers; a failure escapes as an exception to the caller.
                var interval = proxy.GetMinDataCollectionInterval(proxyType).Result;
                _MinIntervalCache[dataType] = interval;
            }
            return _MinIntervalCache[dataType];
        }

        /// <summary>
        /// Get analytics dependencies of a analytics data type, used to make sure query proxy for dependencies
        /// if 3rd party app not query the corresponding dependencies
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private List<Type> GetDependencies(Type dataType)
        {
            // Cached per analytics type after the first successful proxy query.
            if (!_AnalyticsDependenciesCache.ContainsKey(dataType))
            {
                var proxyType = _DataConverter.FindDataTypeMappingInfo(dataType.ToString()).ProxyType;
                var proxy = DtpProxy;
                if (proxy == null)
                {
                    // Not cached; with no proxy, an analytics request turns into a request for no
                    // types.
                    return new List<Type>();
                }

                var disProxyTypes = proxy.GetAnalyticsDependencies(proxyType).Result;
                // Each proxy dependency type is mapped back to its adapter type, so the list can
                // go straight to RequestPeriodicCollections or CancelPeriodicRequests.
                _AnalyticsDependenciesCache[dataType] = disProxyTypes.Select(type => _DataConverter.FindDataTypeMappingInfo(type.ToString(), false).AdapterType).ToList();
            }
            return _AnalyticsDependenciesCache[dataType];
        }

        /// <summary>
        /// Parse xml content
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static XElement ParseXML(string text)
        {
            // The reader is created with no XmlResolver, so external resources in the text are not
            // resolved, and the root element of the parsed document is returned.
            using (var sr = new System.IO.StringReader(text))
            using (var reader = XmlReader.Create(sr, new XmlReaderSettings() { XmlResolver = null }))
                return XDocument.Load(reader).Root;
        }

        /// <summary>
        /// Initialize persist file
        /// </summary>
        private void SetupPersistSettingsFile()
        {
            // Create a config manager and fill it in first. It's important to define the selector before anything else happens
            var storage = new XmlFileStorage(ApplicationData.GetLocalPathName("DtpAdapter.cfg"));
            // PersistentSettings is bound to the DtpAdapter.cfg file in the local application data
            // path.
            ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(storage), true);

            _Logger.Info("DtpAdapter persistent settings file configured.");
        }

        /// <summary>
        /// Process request records in persist, aggregate them to minimize amount of requests
        /// </summary>
        /// <returns></returns>
        private bool ProcessPeriodicCollectionAggregation()
        {
            // Calculate max toTime and min interval for each data type, so requests from apps can be executed at same time, and at fastest possible rate
            Dictionary<Type, (DateTimeOffset maxToTime, uint minInterval)> typeTimes = new Dictionary<Type, (DateTimeOffset, uint)>();
            // The lock is held only while folding the records; the slow proxy calls below run
            // after it is released.
            lock (_AppRequestLock)
            {
                foreach (var info in AppRequests)
                {
                    // Example: app A asks for CpuDynamicData until 10:00 every 60 s and app B
                    // until 10:30 every 20 s; the merged entry is (10:30, 20). A 0 from any app
                    // makes the minimum 0, which later selects the recommended interval.
                    if (!typeTimes.ContainsKey(info.DataType))
                    {
                        typeTimes.Add(info.DataType, new ValueTuple<DateTimeOffset, uint>(info.ToTime, info.IntervalInSecs));
                    }
                    else
                    {
                        var existTime = typeTimes[info.DataType];
                        typeTimes[info.DataType] = new ValueTuple<DateTimeOffset, uint>
                        (
                            existTime.maxToTime > info.ToTime ? existTime.maxToTime : info.ToTime,
                            existTime.minInterval < info.IntervalInSecs ? existTime.minInterval : info.IntervalInSecs
                        );
                    }
                }
            }

            try
            {
                foreach (var kv in typeTimes)
                {
                    var dataType = kv.Key;
                    var proxyType = _DataConverter.FindDataTypeMappingInfo(dataType.ToString()).ProxyType;
                    var (maxToTime, minInterval) = kv.Value;
                    // The proxy's floor for this type, or TimeSpan.MaxValue with no proxy.
                    var requiredInterval = GetMinInterval(dataType);
                    // The app interval is used as given unless it is 0 and the type has a
                    // recommended value; a 0 with no recommendation stays at zero seconds.
                    var intervalInSecs = minInterval == 0 && _RecommendedIntervals.ContainsKey(dataType) ? _RecommendedIntervals[dataType] : TimeSpan.FromSeconds(minInterval);
                    // Takes the larger value, so the request never asks for collection faster than
                    // the proxy allows.
                    var actualInterval = intervalInSecs > requiredInterval ? intervalInSecs : requiredInterval;
                    // Records added at run time can expire after loading, so expiry is checked
                    // here as well.
                    if (maxToTime < DateTimeOffset.Now)
                    {
                        // Request already expired
                        continue;
                    }

                    // Only the first existing proxy request for the type is examined.
                    var requests = DtpProxy?.RetrievePeriodicCollectionRequestAsync(proxyType, "", _Cts.Token).Result;
                    if (requests != null && requests.Count > 0)
                    {
                        var request = requests.First();
                        // The existing request is replaced when it ends more than 1 s before
                        // maxToTime or polls slower than needed. Example: it expires at 10:00
                        // every 30 s while 10:30 every 20 s is needed, so it is cancelled and
                        // restarted. If it expires at 10:30 every 15 s, it is kept.
                        if (maxToTime - request.Expires > TimeSpan.FromSeconds(1) || request.Interval > actualInterval)
                        {
                            // The previous request is shorter or less frequent, that previous request must to be canceled
                            _Logger.Info($"Cancel previous shorter/less frequent request for {dataType}");
                            try
                            {
                                // A failed cancel is logged and ignored, and the new request below
                                // is still started.
                                DtpProxy?.CancelPeriodicCollectionRequestAsync(proxyType, "", _Cts.Token).Wait();
                            }
                            catch (Exception ex)
                            {
                                // Apparently agent expires the request before this call reaches agent
                                _Logger.Error("Ignoring exception on cancel collection request", ex);
                            }
                        }
                        else
                        {
                            // Previous requests covers all requests from apps
                            _Logger.Info($"Previous request for {dataType} is long/frequent enough to cover all current apps");
                            continue;
                        }
                    }

                    // The duration runs from now to the latest end time among the apps.
                    var duration = maxToTime - DateTimeOffset.Now;
                    _Logger.Info($"Make a new request for {dataType} with interval {actualInterval}, expire at {maxToTime}");
                    // Any exception here or from the retrieval above goes to the outer catch,
                    // which skips every remaining data type.
                    DtpProxy?.StartPeriodicCollectionRequestAsync(proxyType, "", actualInterval, duration, _Cts.Token).Wait();
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception on processing periodic collection aggregation", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether instrumentation and analytics stacks is ready
        /// </summary>
        public bool IsDtpReady()
        {
            // False when no proxy is found; an exception from the proxy call is not caught here.
            return DtpProxy?.IsDtpInitializedAsync().Result ?? false;
        }

        /// <summary>
        /// Check if DTP instrumentation and analytics stacks exists.
        /// </summary>
        /// <returns></returns>
        public bool IsDtpInstalled()
        {
            var registryPositions = new List<string>();
            registryPositions.Add(INSTRUMENTATION_EXEC_PATH_REGISTRY);
            registryPositions.Add(ANALYTICS_EXEC_PATH_REGISTRY);
            foreach (var registry in registryPositions)
            {
                // A null or empty value, or a path to a missing file, makes the method return
                // false at once.
                var file = (Torritix.Obviria.FrameworkCore.Storage.Registry.GetValue(registry, string.Empty))?.ToString();
                if (string.IsNullOrEmpty(file))
                {
                    _Logger.Error("cannot file DTP subagent execution path in registry " + registry);
                    return false;
                }
                else if (!System.IO.File.Exists(file))
                {
                    _Logger.Error("DTP subagent " + file + " does not exist");
                    return false;
                }
            }

            _Logger.Info("DTP subagents are installed");
            return true;
        }

        #region Periodic collections

        /// <summary>
        /// Make a periodic collection request
        /// </summary>
        /// <param name="appId">id of calling app</param>
        /// <param name="datatypeTypes">list of adpater datatype types requested from DTP</param>
        /// <param name="requestDuration">duration of this request</param>
        /// <param name="intervalInSecs">collection frequency in second, passing 0 to use smallest interval</param>
        public bool RequestPeriodicCollections(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs = 0)
        {
            _Logger.Info($"{nameof(RequestPeriodicCollections)} for {string.Join(", ", datatypeTypes)} with duration {requestDuration}");

            // Computed once, so every type in this call shares the same end time.
            var endTime = DateTimeOffset.Now + requestDuration;

            lock (_AppRequestLock)
            {
                // The list copy is shallow, so existing records edited below change in the cache
                // at once; the persisted XML changes only at the assignment after the loop.
                var updatedRequests = new List<AppPeriodicRequestInfo>(AppRequests);
                foreach (var type in datatypeTypes)
                {
                    bool needAddNewRequest = true;
                    foreach (var info in updatedRequests)
                    {
                        // A repeat request by the same app for the same type overwrites its end
                        // time and interval and adds no record, so a later, shorter request can
                        // bring the end time earlier.
                        if (info.AppId == appId && info.DataType == type)
                        {
                            // Update end time and interval
                            _Logger.Info($"update app request by {appId} for {type} with end time {endTime}");
                            info.ToTime = endTime;
                            info.IntervalInSecs = intervalInSecs;
                            needAddNewRequest = false;
                        }
                    }

                    if (needAddNewRequest)
                    {
                        _Logger.Info($"Add app request by {appId} for {type} with end time {endTime}");
                        updatedRequests.Add(new AppPeriodicRequestInfo(appId, type, endTime, intervalInSecs));
                    }
                }

                // The setter rewrites the persisted request XML.
                AppRequests = updatedRequests;
            }

            // Runs outside the lock and returns the aggregation result, false if any proxy step
            // threw.
            return ProcessPeriodicCollectionAggregation();
        }

        /// <summary>
        /// Retrieve available periodic collections
        /// </summary>
        /// <param name="datatypeType">datatype requested</param>
        /// <param name="fromTime">from time</param>
        /// <param name="toTime">to time</param>
        /// <returns>requested items</returns>
        public List<StampedDatatypeItem> RetrievePeriodicCollectionData(Type datatypeType, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            // Items come straight from the proxy's stored client data for the time window; no app
            // request record is consulted.
            var dataItems = new List<StampedDatatypeItem>();
            var proxyType = _DataConverter.FindDataTypeMappingInfo(datatypeType.ToString()).ProxyType;

            var items = new List<RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem>();
            try
            {
                // A missing proxy or a null result keeps the empty list, and an exception is
                // logged, so the caller gets an empty list rather than an error.
                items = DtpProxy?.RetrieveClientDataAsync(proxyType, "", fromTime, toTime, _Cts.Token).Result ?? items;
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception on retrieving periodic collection data", ex);
            }

            _Logger.Info($"{nameof(RetrievePeriodicCollectionData)} get {items.Count} items for type {datatypeType} from {fromTime} to {toTime}");

            foreach (var item in items)
            {
                // Items the converter returns null for are dropped, and the proxy timestamp and
                // item id are kept on each converted item.
                var dataItem = _DataConverter.ConvertFromProxy(item.Value);
                if (dataItem != null)
                    dataItems.Add(new StampedDatatypeItem(item.Timestamp, item.ItemId, dataItem));
            }

            return dataItems;
        }

        /// <summary>
        /// Stop the periodic collection
        /// </summary>
        /// <param name="appId">id of calling app</param>
        /// <param name="datatypeTypes">datatype request</param>
        public void CancelPeriodicRequests(Guid appId, List<Type> datatypeTypes)
        {
            // Everything, including the proxy calls, is inside one try, so failures are only
            // logged and the caller sees no result.
            try
            {
                _Logger.Info($"{nameof(CancelPeriodicRequests)} for {string.Join(", ", datatypeTypes)} by {appId}");

                var originalRequests = new List<Type>();

                lock (_AppRequestLock)
                {
                    var updatedRequests = new List<AppPeriodicRequestInfo>(AppRequests);
                    foreach (var dataType in datatypeTypes)
                    {
                        // SingleOrDefault throws if two records share this app and type, and that
                        // goes to the outer catch. The request path updates instead of adding,
                        // which keeps one record per pair.
                        var toBeRemoved = updatedRequests.SingleOrDefault(r => r.AppId == appId && r.DataType == dataType);
                        if (toBeRemoved != null)
                        {
                            originalRequests.Add(dataType);
                            updatedRequests.Remove(toBeRemoved);
                        }
                    }

                    // Cancels the proxy request for every listed type, including types this app
                    // never requested and types other apps still need. The aggregation below then
                    // starts requests again for types that still have records. These calls run
                    // while the request lock is held.
                    foreach (var dataType in datatypeTypes)
                    {
                        _Logger.Info($"Cancel request for {dataType}, Original request: {originalRequests.Contains(dataType)}");
                        var proxyType = _DataConverter.FindDataTypeMappingInfo(dataType.ToString()).ProxyType;
                        DtpProxy?.CancelPeriodicCollectionRequestAsync(proxyType, "", _Cts.Token).Wait();
                    }

                    // Saved after the proxy cancels, so an exception from a cancel leaves the
                    // persisted records unchanged.
                    AppRequests = updatedRequests;
                }

                // Restarts merged requests for the records that remain; its result is not used.
                ProcessPeriodicCollectionAggregation();
            }
            catch (Exception ex)
            {
                _Logger.Error($"Exception on cancelling periodic collection data {ex.Message}");
            }
        }

        #endregion

        #region Periodic analytics

        /// <summary>
        /// Make a periodic analytics request, a periodic collection for analytics source will also be requested, unless app already requests it
        /// </summary>
        /// <param name="appId">id of calling app</param>
        /// <param name="datatypeTypes">list of datatype types requested from DTP</param>
        /// <param name="requestDuration">duration of this request</param>
        /// <param name="intervalInSecs">collection frequency in second, passing 0 to use smallest interval</param>
        public bool RequestPeriodicCollectionsForAnalytics(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs = 0)
        {
            _Logger.Info($"{nameof(RequestPeriodicCollectionsForAnalytics)} for {string.Join(", ", datatypeTypes)} with duration {requestDuration}");

            // Request dependencies
            var dependency = datatypeTypes.SelectMany(type => GetDependencies(type)).Distinct().ToList();
            // The dependencies become ordinary collection records, so their expiry and merging
            // follow the collection rules.
            return RequestPeriodicCollections(appId, dependency, requestDuration, intervalInSecs);
        }

        /// <summary>
        /// Retrieve analytics data from timeframe of specified timestamps
        /// </summary>
        /// <param name="datatypeType">datatype requested</param>
        /// <param name="fromTime">from time</param>
        /// <param name="toTime">to time</param>
        /// <returns>requested items</returns>
        public List<StampedDatatypeItem> RetrieveAnalytics(Type datatypeType, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            _Logger.Info($"{nameof(RetrieveAnalytics)} for type {datatypeType} from {fromTime} to {toTime}");

            var dataItems = new List<StampedDatatypeItem>();
            var proxyType = _DataConverter.FindDataTypeMappingInfo(datatypeType.ToString()).ProxyType;

            var items = new List<RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem>();
            try
            {
                // Runs the proxy's custom analysis over the given window; failures and a missing
                // proxy give an empty list, as with collection data.
                items = DtpProxy?.RunCustomAnalysisAsync(proxyType, "", fromTime, toTime, _Cts.Token).Result ?? items;
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception on retrieving analytics", ex);
            }

            foreach (var item in items)
            {
                var dataItem = _DataConverter.ConvertFromProxy(item.Value);
                if (dataItem != null)
                    dataItems.Add(new StampedDatatypeItem(item.Timestamp, item.ItemId, dataItem));
            }

            return dataItems;
        }

        /// <summary>
        /// Stop the periodic analytics request, will also stop request generate for analytics source, unless there are other requests from other apps
        /// </summary>
        /// <param name="appId">id of calling app</param>
        /// <param name="datatypeTypes">datatype request</param>
        public void CancelPeriodicRequestsForAnalytics(Guid appId, List<Type> datatypeTypes)
        {
            _Logger.Info($"{nameof(CancelPeriodicRequests)} for {string.Join(", ", datatypeTypes)} by {appId}");

            // Cancel dependency
            var dependency = datatypeTypes.SelectMany(type => GetDependencies(type)).Distinct().ToList();
            // The re-aggregation inside CancelPeriodicRequests restarts a dependency's proxy
            // request when other apps still hold records for it.
            CancelPeriodicRequests(appId, dependency);
        }

        /// <summary>
        /// Collecting data on demand
        /// </summary>
        /// <param name="datatypeType">datatype requested</param>
        public List<StampedDatatypeItem> CollectData(Type datatypeType)
        {
            _Logger.Info($"{nameof(CollectData)} for type {datatypeType}");

            var dataItems = new List<StampedDatatypeItem>();
            var proxyType = _DataConverter.FindDataTypeMappingInfo(datatypeType.ToString()).ProxyType;

            var items = new List<RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem>();
            try
            {
                // A one-off collection that needs no app request record and leaves the stored
                // requests untouched.
                items = DtpProxy?.CollectDatatypeAsync(proxyType, "", _Cts.Token).Result ?? items;
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception on collecting data", ex);
            }

            foreach (var item in items)
            {
                var dataItem = _DataConverter.ConvertFromProxy(item.Value);
                if (dataItem != null)
                    dataItems.Add(new StampedDatatypeItem(item.Timestamp, item.ItemId, dataItem));
            }

            return dataItems;
        }

        #endregion

        #region App subscription

        /// <summary>
        /// Get callback of interested apps on given data type triggered by subscription
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private List<IDtpCallback> GetSubscriptionReceivers(Type dataType)
        {
            // The generic Get method of the command router is found once, then closed over each
            // subscription's stored plugin type and invoked on CommandRouter.
            var routerT = typeof(IPluginCommandRouter);
            var getMethod = routerT.GetMethod(nameof(IPluginCommandRouter.Get));
            lock (_AppSubscriptionLock)
            {
                // Matches by exact equality of stored data type; results that are null or do not
                // implement IDtpCallback are dropped.
                return AppSubscriptions.Where(x => x.DataType == dataType)
                .Select(x => getMethod.MakeGenericMethod(x.PluginType).Invoke(CommandRouter, null))
                .Select(x => x as IDtpCallback )
                .Where(x => x != null)
                .ToList();
            }
        }

        /// <summary>
        /// Callback handle subscription data
        /// </summary>
        /// <param name="items"></param>
        public void SubscriptionCallback(List<RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem> items)
        {
            var dataItems = new List<StampedDatatypeItem>();
            foreach (var item in items)
            {
                var dataItem = _DataConverter.ConvertFromProxy(item.Value);
                if (dataItem != null)
                    dataItems.Add(new StampedDatatypeItem(item.Timestamp, item.ItemId, dataItem));
            }

            // Nothing is dispatched when no item converts.
            if (dataItems.Count == 0)
            {
                return;
            }

            // Receivers are chosen by the run-time type of the first converted item only, so the
            // batch is treated as one data type.
            var dataType = dataItems.First().Value.GetType();
            var receivers = GetSubscriptionReceivers(dataType);
            if (receivers.Count == 0)
            {
                return;
            }

            foreach ( var receiver in receivers)
            {
                // Every receiver gets the same list instance, and an exception from one receiver
                // ends the loop and leaves this method.
                receiver.ReceiveSubscriptionData(dataItems);
            }
        }

        /// <summary>
        /// Subscript data change
        /// </summary>
        /// <param name="appId">app id</param>
        /// <param name="pluginType">plugin type request subscription</param>
        /// <param name="datatypeTypes">datatypes subscript</param>
        /// <returns></returns>
        public bool Subscribe(Guid appId, Type pluginType, List<Type> datatypeTypes)
        {
            _Logger.Info($"Subscribe for {string.Join(", ", datatypeTypes)}");

            // The callback interface must appear among the interfaces the type implements;
            // otherwise nothing is subscribed or saved.
            if (!pluginType.GetInterfaces().Contains(typeof(IDtpCallback)))
            {
                _Logger.Error($"{pluginType} does not implement IDtpCallback interface, cannot subscribe");
                return false;
            }
            var result = true;
            lock (_AppSubscriptionLock)
            {
                var updatedSubscriptions = new List<AppSubscriptionInfo>(AppSubscriptions);
                foreach (var dataType in datatypeTypes)
                {
                    // The duplicate check is per app and data type, so a second plugin type from
                    // the same app for the same data type is skipped.
                    var exist = updatedSubscriptions.FirstOrDefault(sub => sub.AppId == appId && sub.DataType == dataType);
                    if (exist != null)
                    {
                        _Logger.Info($"{appId} already subscribed to {dataType}");
                        continue;
                    }

                    var proxyType = _DataConverter.FindDataTypeMappingInfo(dataType.ToString()).ProxyType;
                    // A missing proxy, a false result or a null result all count as failure. The
                    // proxy subscribe is called for each new app record, even when another app
                    // already subscribes to the type.
                    if (DtpProxy?.SubscribeAsync(proxyType, "", _Cts.Token).Result != true)
                    {
                        _Logger.Info($"subscribe to {proxyType} fail");
                        // The failure is recorded, but the remaining types are still tried, and
                        // the successful ones are still saved.
                        result = false;
                        continue;
                    }

                    _Logger.Info($"subscribe to {proxyType} success");

                    updatedSubscriptions.Add(new AppSubscriptionInfo(appId, pluginType, dataType));
                }

                // Saved even after a partial failure, so only the confirmed subscriptions are
                // persisted.
                AppSubscriptions = updatedSubscriptions;
            }

            return result;
        }


        /// <summary>
        /// Un-subscript data change
        /// </summary>
        /// <param name="appId">app id</param>
        /// <param name="datatypeTypes">datatypes subscript</param>
        /// <returns></returns>
        public bool Unsubscribe(Guid appId, List<Type> datatypeTypes)
        {
            _Logger.Info($"Unsubscribe for {string.Join(", ", datatypeTypes)}");

            var result = true;
            lock (_AppSubscriptionLock)
            {
                var updatedSubscriptions = new List<AppSubscriptionInfo>(AppSubscriptions);
                foreach (var dataType in datatypeTypes)
                {
                    var exist = updatedSubscriptions.FirstOrDefault(sub => sub.AppId == appId && sub.DataType == dataType);
                    if (exist == null)
                    {
                        // A type with no record for this app is skipped and does not change the
                        // result.
                        _Logger.Info($"{appId} has not subscribed to {dataType}");
                        continue;
                    }

                    var proxyType = _DataConverter.FindDataTypeMappingInfo(dataType.ToString()).ProxyType;
                    // The proxy unsubscribe is sent whenever this app had a record, without
                    // checking whether other apps still hold records for the type.
                    if (DtpProxy?.UnsubscribeAsync(proxyType, "", _Cts.Token).Result != true)
                    {
                        _Logger.Info($"unsubscribe to {proxyType} fail");
                        result = false;
                        continue;
                    }

                    _Logger.Info($"unsubscribe to {proxyType} success");
                    // Removed only after the proxy confirms, so failed types stay recorded and can
                    // be unsubscribed again later.
                    updatedSubscriptions.Remove(exist);
                }

                // Persists the remaining subscriptions, including those whose unsubscribe failed.
                AppSubscriptions = updatedSubscriptions;
            }

            return result;
        }

        #endregion
    }
}
