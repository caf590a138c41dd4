/*
 * Bridges the proxy IDtpProxy interface to two SDK plugins, one for instrumentation and one for
 * analytics, that are found when the agent's plugins start. The plugins-started handler keeps a
 * reference to each SDK and listens for its availability. Once an SDK reports Available, it is
 * initialized with a shared cancellation token, and after instrumentation init succeeds the
 * persisted subscriptions are replayed. Interface calls map proxy Types to DTP types through
 * DataConverter, call the matching SDK, and convert results back. Subscriptions live in a locked
 * in-memory list that is rewritten to an XML file on every change.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using RalveZa.DthProxy.Interfaces.DtpProxy;
using Torritix.TechHub.Client.Analytics;
using Torritix.TechHub.Client.Instrumentation;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using StampedDatatypeItem = RalveZa.DthProxy.Interfaces.DtpProxy.StampedDatatypeItem;

namespace RalveZa.DthProxy.Plugin.DtpProxy
{
    [Plugin("{57DE4E9E-D516-483A-9993-2DC7F9B7B81E}", "DtpProxyPlugin", Version = "1.0.0.0", Description = "DTP Proxy Plugin")]
    [Descriptor(Description = "DTP Proxy Plugin")]
    [Publisher(Name = "Torritix Inc.", Website = "https://www.torritix.example", Support = "This plugin implements IDtpProxy Plugin.")]
    [PublishedInterface(typeof(IDtpProxy))]
    public class DtpProxy :
        BaseAgentPlugin, IDtpProxy
    {
        /// <summary>
        /// These constants repeat the values given in the Plugin and Publisher attributes above.
        /// </summary>
        private const string PLUGIN_ID = "{57DE4E9E-D516-483A-9993-2DC7F9B7B81E}";
        private const string PLUGIN_NAME = "DtpProxyPlugin";
        private const string PLUGIN_VERSION = "1.0.0.0";
        private const string PLUGIN_DESCRIPTION = "DTP Proxy Plugin";
        private const string PUBLISHER_COMPANY = "Torritix Inc.";
        private const string PUBLISHER_WEBSITE = "https://www.torritix.example";
        private const string PUBLISHER_SUPPORT = "This plugin implements IDtpProxy Plugin.";

        /// <summary>
        /// The constructor nests these folders: torritixFolder, then subagentFolder, then
        /// pluginFolder, which holds the persistPath file.
        /// </summary>
        private readonly string torritixFolder;
        private readonly string subagentFolder;
        private readonly string pluginFolder;
        private readonly string persistPath;

        /// <summary>
        /// Identifies this client to InitializeAsync of both SDKs.
        /// </summary>
        private readonly ClientAppId dtpClientId = new ClientAppId(Guid.Parse("{00000000-0000-0000-0000-000000000000}"));
        /// <summary>
        /// Parses text into an XDocument and returns its root element. With XmlResolver set to
        /// null, the reader does not resolve external references while loading.
        /// </summary>
        private static XElement ParseXML(string text)
        {
            using (var txt = new StringReader(text))
            {
                var settings = new XmlReaderSettings
                {
                    XmlResolver = null
                };

                using (var doc = XmlReader.Create(txt, settings))
                {
                    return XDocument.Load(doc).Root;
                }
            }
        }

        /// <summary>
        /// Returns the first plugin that implements T, or null when none in the collection does.
        /// </summary>
        private static T FindPlugin<T>(IReadOnlyCollection<IFrameworkPlugin> plugins)
            where T : class
        {
            IFrameworkPlugin plugin = plugins.FirstOrDefault(o => o is T);
            return plugin != null ? plugin as T : null;
        }

        /// <summary>
        /// Translates between proxy Type names and DTP types, and converts DTP values into proxy
        /// items.
        /// </summary>
        private readonly DataConverter dataConverter;
        private readonly DtpMetaData dtpMetaData;
        /// <summary>
        /// Assigned only in OnPluginsStarted, so it stays null until the instrumentation SDK plugin
        /// has been started.
        /// </summary>
        private IInstrumentationClientSdk instrumentationClient;
        private IAnalyticsClientSdk analyticsClient;
        /// <summary>
        /// Hold the latest init chain for each SDK, so the availability handlers can skip a new
        /// init while one is still running.
        /// </summary>
        private Task instrumentationInitTask = null;
        private Task analyticsInitTask = null;

        /// <summary>
        /// For example, the persisted file ends up at
        /// &lt;AgentDataDirectory&gt;/Torritix/RalveZa.DthProxy/DtpProxy/DtpProxy.cfg.
        /// </summary>
        public DtpProxy(IAgent agent) : base(agent, "DtpProxy")
        {
            torritixFolder = Path.Combine(agent.AgentDataDirectory, "Torritix");
            subagentFolder = Path.Combine(torritixFolder, "RalveZa.DthProxy");
            pluginFolder = Path.Combine(subagentFolder, "DtpProxy");
            persistPath = Path.Combine(pluginFolder, "DtpProxy.cfg");

            // The converter writes to this plugin's own log.
            dataConverter = new DataConverter(Log);
            dtpMetaData = new DtpMetaData();

            //interested in plugins started event to find DTP instrumentation SDK
            agent.PluginManager.PluginsStarted += OnPluginsStarted;
        }

        /// <summary>
        /// Runs when the instrumentation SDK's availability changes; every status other than
        /// Available is ignored.
        /// </summary>
        private void OnInstrumentationAvailabilityChanged(object sender, DtpAvailabilityEventArgs e)
        {
            if (e.Status != DtpStatus.Available)
            {
                return;
            }

            Log.Info("instrumentation plugin is initiated");
            // A repeated Available event during a running init is dropped. Once the previous chain
            // has finished, even with a fault or cancellation, a new init may start.
            if (instrumentationInitTask != null && !instrumentationInitTask.IsCompleted)
            {
                Log.Info("instrumentation init task already processing");
                return;
            }

            Log.Info("initializing instrumentation SDK");
            // Both continuations use OnlyOnRanToCompletion. If InitializeAsync faults or is
            // cancelled, neither the log step nor RestoreSubscriptionsAsync runs, and the stored
            // task ends cancelled, so IsDtpInitializedAsync reports false.
            instrumentationInitTask = instrumentationClient.InitializeAsync(dtpClientId, cts.Token).ContinueWith((_) =>
            {
                Log.Info("instrumentation SDK is initialized");
            }, cts.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default).ContinueWith((_) =>
            {
                return RestoreSubscriptionsAsync();
            }, cts.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        /// <summary>
        /// Same flow as the instrumentation handler, except that no subscriptions are restored
        /// after analytics init.
        /// </summary>
        private void OnAnalyticsAvailabilityChanged(object sender, DtpAvailabilityEventArgs e)
        {
            if (e.Status != DtpStatus.Available)
            {
                return;
            }

            Log.Info("analytics plugin is initiated");
            // Skips a second init while one is still in progress.
            if (analyticsInitTask != null && !analyticsInitTask.IsCompleted)
            {
                Log.Info("analytics init task already processing");
                return;
            }

            Log.Info("initializing analytics SDK");
            analyticsInitTask = analyticsClient.InitializeAsync(dtpClientId, cts.Token).ContinueWith((_) =>
            {
                Log.Info("analytics SDK is initialized");
            }, cts.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        /// <summary>
        /// ChangedPlugins may hold only some plugins. An SDK missing from this event keeps its
        /// earlier reference, and an SDK whose instance changed is swapped.
        /// </summary>
        private void OnPluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // A new instance replaces the old one only when it differs. The handler is first
            // detached from the old instance so that the old instance's events no longer start
            // init chains.
            var idtp = FindPlugin<IInstrumentationClientSdk>(e.ChangedPlugins);
            if (idtp != null && idtp != instrumentationClient)
            {
                if (instrumentationClient != null)
                {
                    instrumentationClient.DtpAvailabilityChanged -= OnInstrumentationAvailabilityChanged;
                }
                instrumentationClient = idtp;
                instrumentationClient.DtpAvailabilityChanged += OnInstrumentationAvailabilityChanged;
            }

            var iAnalyticsDtpClient = FindPlugin<IAnalyticsClientSdk>(e.ChangedPlugins);
            if (iAnalyticsDtpClient != null && iAnalyticsDtpClient != analyticsClient)
            {
                if (analyticsClient != null)
                {
                    analyticsClient.DtpAvailabilityChanged -= OnAnalyticsAvailabilityChanged;
                }
                analyticsClient = iAnalyticsDtpClient;
                analyticsClient.DtpAvailabilityChanged += OnAnalyticsAvailabilityChanged;
            };


            // Check if both plugins are found
            if (null != instrumentationClient && null != analyticsClient)
            {
                // Only logged; readiness is reported through IsDtpAvailable and
                // IsDtpInitializedAsync.
                Log.Info("both DTP client plugin have been found");
            }
        }

        /// <summary>
        /// Creates the persist folder if it is missing; a creation failure is logged and not
        /// rethrown.
        /// </summary>
        private void SetupPersistFolder()
        {
            if (!Directory.Exists(pluginFolder))
            {
                try
                {
                    // CreateDirectory also creates the missing parent folders above pluginFolder.
                    Directory.CreateDirectory(pluginFolder);
                }
                catch
                {
                    Log.Error("Failed to create DtpProxy persist data folder.");
                }
            }
        }
        /// <summary>
        /// The folder is prepared at start so later calls to SaveSubscriptionsRecords have a
        /// directory to write to.
        /// </summary>
        protected override void OnPluginStarting()
        {
            base.OnPluginStarting();

            //create persist folder
            SetupPersistFolder();
        }

        /// <summary>
        /// Handlers are detached before the token is cancelled and disposed, so no availability
        /// event can start a new init chain after stopping.
        /// </summary>
        protected override void OnPluginStopping()
        {
            if (null != instrumentationClient)
            {
                instrumentationClient.DtpAvailabilityChanged -= OnInstrumentationAvailabilityChanged;
            }
            if (null != analyticsClient)
            {
                analyticsClient.DtpAvailabilityChanged -= OnAnalyticsAvailabilityChanged;
            }
            base.OnPluginStopping();

            // Cancelling stops pending init continuations and restore calls that were given
            // cts.Token.
            cts.Cancel();
            cts.Dispose();
        }

        /// <summary>
        /// Shared by both init chains and the subscription restore; cancelled when the plugin
        /// stops.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        //Be called by consumer, so make it thread-safe
        private readonly List<SubscriptionInfo> subscriptionInfos = new();
        /// <summary>
        /// Writes a subscriptions root with one subscription element per entry, holding the Type's
        /// ToString name and the item id. For example, two entries give two child elements. The
        /// file is overwritten each time.
        /// </summary>
        private void SaveSubscriptionsRecords()
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("subscriptions");

            // Callers also hold this lock; Monitor locks are reentrant, so the nested lock does
            // not block.
            lock (subscriptionInfos)
            {
                foreach (var info in subscriptionInfos)
                {
                    var sub = doc.CreateElement("subscription");
                    // RestoreSubscriptionsAsync reads this Type name back through
                    // FindDataTypeMappingInfo to recover the proxy Type.
                    sub.SetAttribute("dataType", info.Datatype.ToString());
                    sub.SetAttribute("itemId", info.ItemId);
                    root.AppendChild(sub);
                }
            }

            doc.AppendChild(root);
            // Save replaces the whole file, so the file always reflects the current list rather
            // than a history.
            doc.Save(persistPath);
        }
        /// <summary>
        /// Resubscribes every record in the persist file. It runs after the instrumentation SDK
        /// finishes initializing.
        /// </summary>
        private async Task RestoreSubscriptionsAsync()
        {
            // A missing file means nothing was saved yet, which counts as a successful restore.
            if (!File.Exists(persistPath))
            {
                Log.Info("no subscription to be restored");
                return;
            }

            string persisted = null;
            var restored = true;
            try
            {
                persisted = File.ReadAllText(persistPath);
                //reload all persisted records
                lock (subscriptionInfos)
                {
                    // The list is cleared so that the duplicate check in SubscribeAsync does not
                    // skip records. Each successful SubscribeAsync adds its entry back and
                    // rewrites the file.
                    subscriptionInfos.Clear();
                }
                // Descendants is enumerated lazily in the foreach below. A record without a
                // dataType or itemId attribute throws there, after earlier records were already
                // subscribed, and lands in the catch.
                var subscriptions = ParseXML(persisted).Descendants().Select(x =>
                {
                    // The true flag matches the other lookups in this class that pass a proxy Type
                    // name.
                    var mappingInfo = dataConverter.FindDataTypeMappingInfo(x.Attribute("dataType").Value, true);
                    return (mappingInfo.ProxyType, x.Attribute("itemId").Value);
                });

                //subscribe all
                foreach (var (type, itemId) in subscriptions)
                {
                    // The compound & operator evaluates both operands, so one failed record does
                    // not stop later ones. For example, with three records and the second failing,
                    // the first and third are subscribed and restored ends false.
                    restored &= await SubscribeAsync(type, itemId, cts.Token);
                }
            }
            catch (Exception ex)
            {
                Log.Error("error on restoring subscriptions", ex);
                restored = false;
            }

            if (!restored)
            {
                // Entries that were not restored are kept by writing the file back as it was read.
                if (persisted != null)
                {
                    try
                    {
                        File.WriteAllText(persistPath, persisted);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("error on keeping persisted subscriptions", ex);
                    }
                }
                // On a failed restore, the "subscription restored" log is skipped.
                return;
            }

            Log.Info("subscription restored");
        }

        #region DtpProxy interface
        /// <summary>
        /// Reports only that both SDK plugins were found, not that they are initialized.
        /// </summary>
        public Task<bool> IsDtpAvailable()
        {
            // Check each dependency and return false if any are null
            return Task.FromResult(instrumentationClient != null && analyticsClient != null);
        }
        public async Task<bool> IsDtpInitializedAsync()
        {
            // A null init task (never started) makes the comparison with true false. For example,
            // if the instrumentation SDK is found but its init faulted, the result is false.
            return await IsDtpAvailable() &&
                instrumentationInitTask?.IsCompletedSuccessfully == true &&
                analyticsInitTask?.IsCompletedSuccessfully == true;
        }

        /// <summary>
        /// Precondition: the instrumentation SDK must have been found, because the client is
        /// dereferenced without a null check. Errors propagate to the caller.
        /// </summary>
        public async Task<List<PeriodicCollectionRequest>> RetrievePeriodicCollectionRequestAsync(Type datatypeType, string itemId, CancellationToken ct)
        {
            Log.Info($"{nameof(RetrievePeriodicCollectionRequestAsync)} for type {datatypeType} item {itemId}");

            // The proxy Type is mapped by its ToString name to the DTP type the SDK expects.
            var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
            // The async stream is buffered into a list first; each DTP request is then copied into
            // a proxy PeriodicCollectionRequest, with the ids turned into strings.
            return (await instrumentationClient.RetrievePeriodicCollectionRequestAsync(type, new ItemId(itemId), ct).ToListAsync(ct))
                .Select(dtpRequest => new PeriodicCollectionRequest
                {
                    DatatypeId = dtpRequest.DatatypeId.ToString(),
                    ItemId = dtpRequest.ItemId.ToString(),
                    RequestId = dtpRequest.RequestId.ToString(),
                    Received = dtpRequest.Received,
                    Expires = dtpRequest.Expires,
                    Interval = dtpRequest.Interval,
                    Duration = dtpRequest.Duration
                }).ToList();
        }

        /// <summary>
        /// Starts one periodic collection request and returns it converted in the same way as
        /// RetrievePeriodicCollectionRequestAsync.
        /// </summary>
        public async Task<PeriodicCollectionRequest> StartPeriodicCollectionRequestAsync(Type datatypeType, string itemId, TimeSpan collectionInterval, TimeSpan requestDuration, CancellationToken ct)
        {
            Log.Info($"{nameof(StartPeriodicCollectionRequestAsync)} for type {datatypeType} item {itemId} in {requestDuration} with interval {collectionInterval}");

            // The interval and duration are passed on unchanged; this method checks neither
            // against GetMinDataCollectionInterval.
            var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
            var request = await instrumentationClient.StartPeriodicCollectionRequestAsync(type, new ItemId(itemId), collectionInterval, requestDuration, ct);
            return new PeriodicCollectionRequest
            {
                DatatypeId = request.DatatypeId.ToString(),
                ItemId = request.ItemId.ToString(),
                RequestId = request.RequestId.ToString(),
                Received = request.Received,
                Expires = request.Expires,
                Interval = request.Interval,
                Duration = request.Duration
            };
        }

        /// <summary>
        /// Streams stored data for the time range. Items the converter cannot map, which return
        /// null, are dropped, so the result can be shorter than the stream.
        /// </summary>
        public async Task<List<StampedDatatypeItem>> RetrieveClientDataAsync(Type datatypeType, string itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        {
            var result = new List<StampedDatatypeItem>();

            var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
            await foreach (var item in instrumentationClient.RetrieveClientDataAsync(type, new ItemId(itemId), fromTime, toTime, ct))
            {
                // The timestamp and item id from the SDK item are kept next to the converted
                // value.
                var dtpItem = dataConverter.ConvertFromDtp(item.Value);
                if (null != dtpItem)
                {
                    result.Add(new StampedDatatypeItem(item.Timestamp, item.ItemId.ToString(), dtpItem));
                }
            }

            // The logged count is the number of items after dropping those that did not convert.
            Log.Info($"{nameof(RetrieveClientDataAsync)} get {result.Count} items for type {datatypeType} item {itemId} from {fromTime} to {toTime}");
            return result;
        }

        /// <summary>
        /// Same conversion as RetrieveClientDataAsync, but the data comes from an on-demand
        /// collection rather than a stored time range.
        /// </summary>
        public async Task<List<StampedDatatypeItem>> CollectDatatypeAsync(Type datatypeType, string itemId, CancellationToken ct)
        {
            Log.Info($"{nameof(CollectDatatypeAsync)} for type {datatypeType} item {itemId}");

            var result = new List<StampedDatatypeItem>();

            var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
            await foreach (var item in instrumentationClient.CollectDatatypeAsync(type, new ItemId(itemId), ct))
            {
                var dtpItem = dataConverter.ConvertFromDtp(item.Value);
                if (null != dtpItem)
                {
                    result.Add(new StampedDatatypeItem(item.Timestamp, item.ItemId.ToString(), dtpItem));
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the analytics SDK, so the analytics client must have been found before this is
        /// called.
        /// </summary>
        public async Task<List<StampedDatatypeItem>> RunCustomAnalysisAsync(Type datatypeType, string itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        {
            Log.Info($"{nameof(RunCustomAnalysisAsync)} for type {datatypeType} item {itemId} from {fromTime} to {toTime}");

            var result = new List<StampedDatatypeItem>();

            var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
            // Unconvertible results are dropped in the same way as in the instrumentation methods.
            await foreach (var item in analyticsClient.RunCustomAnalysisAsync(type, new ItemId(itemId), fromTime, toTime, ct))
            {
                var dtpItem = dataConverter.ConvertFromDtp(item.Value);
                if (null != dtpItem)
                {
                    result.Add(new StampedDatatypeItem(item.Timestamp, item.ItemId.ToString(), dtpItem));
                }
            }

            return result;
        }

        /// <summary>
        /// Cancels every active periodic request for the type and item. Errors are only logged, so
        /// the caller cannot tell whether cancelling succeeded.
        /// </summary>
        public async Task CancelPeriodicCollectionRequestAsync(Type datatypeType, string itemId, CancellationToken ct)
        {
            try {
                Log.Info($"{nameof(CancelPeriodicCollectionRequestAsync)} for type {datatypeType} item {itemId}");

                var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
                // The requests are buffered first, then cancelled one at a time. An exception
                // stops the loop and leaves the remaining requests running.
                var requests = await instrumentationClient.RetrievePeriodicCollectionRequestAsync(type, new ItemId(itemId), ct).ToListAsync(ct);
                foreach (var request in requests)
                {
                    // The result of CancelAsync is not checked here.
                    await request.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the exception object.
                Log.Error($"{nameof(CancelPeriodicCollectionRequestAsync)} - " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the proxy Type to its DTP type, asks the metadata for its analytics dependencies,
        /// and maps each one back to a proxy Type. The back-mapping passes false, the flag used
        /// here for DTP-side names.
        /// </summary>
        public Task<List<Type>> GetAnalyticsDependencies(Type datatypeType)
        {
            var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
            return Task.FromResult(dtpMetaData.GetAnalyticsDependencies(type).Select(dep => dataConverter.FindDataTypeMappingInfo(dep.ToString(), false).ProxyType).ToList());
        }

        /// <summary>
        /// Looks up the minimum collection interval for the mapped DTP type in the metadata.
        /// </summary>
        public Task<TimeSpan> GetMinDataCollectionInterval(Type datatypeType)
        {
            var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
            return Task.FromResult(dtpMetaData.GetMinDataCollectionInterval(type));
        }

        /// <summary>
        /// Called by the instrumentation SDK whenever a subscription delivers data. Items are
        /// converted, null conversions are dropped, and the rest are sent to the subscription
        /// bridge plugin.
        /// </summary>
        private void SubscriptionCallback(Subscription sub, IEnumerable<StampedCollectionDatatypeItem> items)
        {
            try
            {
                // strip datatype from the data items
                var resultItems = new List<StampedDatatypeItem>();
                foreach (var item in items)
                {
                    var dtpItem = dataConverter.ConvertFromDtp(item.Value);
                    if (null != dtpItem)
                    {
                        resultItems.Add(new StampedDatatypeItem(item.Timestamp, item.ItemId.ToString(), dtpItem));
                    }
                }

                // The bridge is looked up on every callback. When no bridge is found, the
                // converted items are discarded without a log.
                var iDtpSubscriptionBridge = Agent.PluginManager.FindPluginByType<IDtpSubscriptionBridge>(PluginResolution.PrivateAssembly);
                iDtpSubscriptionBridge?.ReceiveData(resultItems);
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings and not rethrown, so they do not reach the SDK
                // that invoked the callback.
                Log.Warning("SubscriptionCallback throws a exception. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when a subscription for the type and item already exists or is created.
        /// Returns false when the SDK returns null or anything throws.
        /// </summary>
        public async Task<bool> SubscribeAsync(Type datatypeType, string itemId, CancellationToken ct)
        {
            try
            {
                Log.Info($"{nameof(SubscribeAsync)} subscribe to type {datatypeType} item [{itemId}]");

                // The duplicate check runs under the lock, but the SDK call happens outside it,
                // because C# does not allow await inside a lock.
                lock (subscriptionInfos)
                {
                    var found = subscriptionInfos.FirstOrDefault((info) => info.Datatype == datatypeType && info.ItemId == itemId);
                    if (found is not null)
                    {
                        Log.Info($"subscription for type {datatypeType} item [{itemId}] already exist, do not subscribe again");
                        // A duplicate request succeeds without calling the SDK again. This is why
                        // RestoreSubscriptionsAsync clears the list before replaying.
                        return true;
                    }
                }

                var type = dataConverter.FindDataTypeMappingInfo(datatypeType.ToString(), true).DtpType;
                var id = new ItemId(itemId);
                // SubscriptionCallback is the handler for every subscription, so data for every
                // type and item arrives through that one method.
                var dtpSub = await instrumentationClient.SubscribeAsync(type, id, SubscriptionCallback, ct);

                
                // A null subscription counts as failure, and nothing is stored or persisted.
                var ret = dtpSub != null;
                if (ret)
                {
                    lock (subscriptionInfos)
                    {
                        // The SDK subscription is stored with the entry so that UnsubscribeAsync
                        // can cancel it later. The file is rewritten while the lock is held.
                        subscriptionInfos.Add(new SubscriptionInfo(datatypeType, itemId, dtpSub));
                        SaveSubscriptionsRecords();
                    }
                }

                Log.Info($"subscribe to type {datatypeType} item[{itemId}] is {(ret ? "succeed" : "failed")}");
                
                return ret;
            }
            catch (Exception ex)
            {
                Log.Error("SubscribeAsync throws a exception. " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns true when no matching subscription exists or when cancelling it succeeded.
        /// Returns false when CancelAsync returns false or anything throws.
        /// </summary>
        public async Task<bool> UnsubscribeAsync(Type datatypeType, string itemId, CancellationToken ct)
        {
            try
            {
                Log.Info($"{nameof(UnsubscribeAsync)} unsubscribe to type {datatypeType} item [{itemId}]");

                bool ret;
                SubscriptionInfo exist;
                lock (subscriptionInfos)
                {
                    // Entries match on the same pair as in SubscribeAsync: the proxy Type and the
                    // exact item id string.
                    exist = subscriptionInfos.FirstOrDefault((info) => info.Datatype == datatypeType && info.ItemId == itemId);
                    if (null == exist)
                    {
                        Log.Info($"subscription for type {datatypeType} item [{itemId}] does not exist, do not unsubscribe");
                        // Unsubscribing something that was never subscribed counts as success.
                        return true;
                    }
                }
                // Cancelling happens outside the lock, because an await cannot appear inside one.
                ret = await exist.Request.CancelAsync();

                // When cancelling fails, the entry stays in the list and in the file, so a later
                // call or restore still knows about it.
                if (ret)
                {
                    lock (subscriptionInfos)
                    {
                        // The entry is removed and the file rewritten under one lock, so the file
                        // matches the list.
                        subscriptionInfos.Remove(exist);
                        SaveSubscriptionsRecords();
                    }
                }

                Log.Info($"unsubscribe to type {datatypeType} item[{itemId}] is {(ret ? "succeed" : "failed")}");
                
                return ret;
            }
            catch (Exception ex)
            {
                Log.Error("UnsubscribeAsync throws a exception. " + ex.Message);
                return false;
            }
        }
        #endregion
    }
}
