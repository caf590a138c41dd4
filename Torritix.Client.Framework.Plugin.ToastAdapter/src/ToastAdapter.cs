/*
 * Carries queued toast and dialog requests from the agent's IToast plugin to the systray
 * notification provider, and sends the user's responses back to the plugins that own them. Awake
 * drains the IToast queue on a pool thread under _LockObj and passes each model to
 * SendNotification. If the provider is missing, _Retry is set, and a later provider start or
 * condition change calls ResendToasts to drain the queue again. The id and contract of each
 * created toast or popup stay in notificationList until an acknowledgement matches them. Clicks go
 * to IToast.ActionTriggered and IMonitor telemetry, and can also launch a protocol URI through
 * cmd.exe.
 */
using Torritix.Obviria.Logger;
using ILog = Torritix.Obviria.Logger.ILog;
using LogonUser = LorveVan.LogonUser;
using PluginStateChangedEventArgs = Torritix.Client.Framework.Common.PluginStateChangedEventArgs;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.ToastAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Notification;
using BELVEDOR.Manager.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ToastAdapter
{
    [Plugin("183DD02B-285C-4693-BE3E-245F43023353", "ToastAdapter", Version = "1.0")]
    [Descriptor(Description = "ToastAdapter Notification")]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(new Type[] { typeof(IToastAdapter), typeof(INotificationResponse) })]
    public class ToastAdapter : IAgentPlugin, IToastAdapter, INotificationResponse, IPluginNotificationHandler
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ToastAdapter));
        // CallBelvedorProtocol launches the protocol command through this delegate and discards
        // the int it returns.
        private readonly Func<string, string, bool, int> _LaunchProcess = LogonUser.LaunchProcess;

        private IAgent _Agent;
        private readonly IPluginStorage _Storage;
        // EnableNotifying sets this to the requested mode, and DisableNotifying resets it to
        // ActivatedNone.
        private NotifyingActivationMode _NotifyingActivationMode;

        private const string PluginId = "183DD02B-285C-4693-BE3E-245F43023353";
        private const string PluginName = "ToastAdapter";
        private const string PluginVersion = "1.0";
        private const string PluginDescription = "ToastAdapter Notification";
        // NotificationActivated passes this as ProtocolInformation.ProtocolUri when it asks the
        // protocol plugin to build a launch URI.
        private const string ProtocolUri = "RalveZa";
        // Sets how long dialog popups last. A DialogNotificationModel sent at 12:00:00 local time
        // gets an end time of 12:00:05.
        private const int _OverlayExpiryInSeconds = 5;

        private readonly string HeartBeatEventType = "Heartbeat";
        // Serializes AwakeInternal, so two concurrent drains cannot interleave their GetList,
        // RemoveAll and send steps.
        private object _LockObj = new object();

        // Set to true when a drain finds no notification provider. ResendToasts drains again only
        // while this is set, and a drain that reaches the toast plugin resets it to false.
        private bool _Retry = false;
        // These ids go to the provider with every call: the first identifies action-center toasts,
        // the second identifies dialog popups, and the third is the application id used for both
        // creation and removal.
        private Guid _SysTrayNotificationPluginId = new Guid("4B49FF29-219B-4453-90AA-6C285EA83A30");
        private Guid _SysTrayPopupPluginId = new Guid("E0982478-D657-45C5-9E8B-20FAFB2D9BDB");
        private Guid _SystrayApplicationId = new Guid("827D5FED-4299-4FF0-859B-FB624A41180E");

        private Guid _PluginGuid = new Guid(PluginId);

        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://www.torritix.example/";
        private const string PublisherSupport = "Torritix";

        // Holds (toast id, contract name) pairs for items created by SendNotification. It is
        // guarded by locking the list itself and is pruned by
        // NotificationOperationAcknowledgedToPlugin.
        private List<Tuple<string, string>> notificationList = new List<Tuple<string, string>>();

        public string SettingsRootName
        {
            get { return "IToastAdapter"; }
        }

        public PluginState PluginState
        {
            // Reports NotInstalled until state info is assigned, either by the host or by
            // PluginsStarted marking this adapter Busy.
            get { return PrivatePluginStateInfo?.State ?? PluginState.NotInstalled; }
            set { }
        }

        public PluginStateInfo PluginStateInfo
        {
            get { return PrivatePluginStateInfo; }

            set { PrivatePluginStateInfo = value; }
        }

        private PluginStateInfo _PluginStateInfo = null;
        private PluginStateInfo PrivatePluginStateInfo
        {
            get { return _PluginStateInfo; }
            set
            {
                _PluginStateInfo = value;
            }
        }

        public event PluginStateChangedEventHandler PluginStateChanged;

        // The storage wraps the same agent. Its event manager is what EnableNotifying and
        // DisableNotifying register against.
        public ToastAdapter(IAgent agent)
        {
            _Agent = agent;
            _Storage = new AgentPluginStorage(agent);
        }

        // Builds identity info from the constants and reports the API version as the same string
        // as the plugin version.
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginApiVersion = PluginVersion,
                PluginDescription = PluginDescription,
            };
        }

        public void OnStartPlugin()
        {
            _Logger.Info(nameof(OnStartPlugin) + " - OnStartPlugin started");
            // These handlers watch for this adapter and for the systray notification provider
            // starting or stopping. OnStopPlugin removes the same two handlers.
            _Agent.PluginManager.PluginsStarted += PluginManager_PluginsStarted;
            _Agent.PluginManager.PluginsStopped += PluginManager_PluginsStopped;

            // Register plugin event notification
            try
            {
                // Subscribes only to heartbeat monitor events. If registration fails, the error is
                // logged and startup continues without event notification.
                EnableNotifying(NotifyingActivationMode.ActivatedAlways, new NotifyIncluding(MonitorEvent.Heartbeat));
            }
            catch (Exception e)
            {
                _Logger.Error("EnableNotifying failed", e);
            }
        }

        // Unregisters event notification first and then detaches the plugin-manager handlers,
        // reversing the order used in OnStartPlugin.
        public void OnStopPlugin()
        {
            // UnRegister plugin event notification
            try
            {
                DisableNotifying();
            }
            catch (Exception e)
            {
                _Logger.Error("DisableNotifying failed", e);
            }

            _Agent.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
            _Agent.PluginManager.PluginsStopped -= PluginManager_PluginsStopped;

            _Logger.Info(nameof(OnStopPlugin) + " - OnStopPlugin stopped");
        }

        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // Casts the event args to the common base type to read ChangedPlugins. A null or empty
            // list ends the handler.
            if (((PluginStateChangedEventArgs)e)?.ChangedPlugins == null || !((PluginStateChangedEventArgs)e).ChangedPlugins.Any())
            {
                return;
            }

            if (((PluginStateChangedEventArgs)e).ChangedPlugins.OfType<ToastAdapter>().Any())
            {
                // Marks this adapter Busy, which the PluginState property then reports.
                PrivatePluginStateInfo = PluginStateInfo.Busy;
                _Logger.Info("Adapter plugin Started");
            }

            // When the notification provider starts, its condition is subscribed and a resend is
            // attempted. This delivers toasts that were queued while the provider was absent.
            if (((PluginStateChangedEventArgs)e).ChangedPlugins.OfType<ISystraySpecificNotificationRequest>().Any())
            {
                InitializeNotificationPluginCondition();
            }
        }

        private void EnableNotifying(NotifyingActivationMode activationMode, NotifyingMode notifyingMode)
        {
            // ActivatedNone is the disabled state that DisableNotifying sets, so it is rejected
            // here.
            if (activationMode == NotifyingActivationMode.ActivatedNone)
            {
                throw new ArgumentException("activationMode must be defined");
            }

            _NotifyingActivationMode = activationMode;
            var storage = _Storage.GetEventManager();

            // Picks the registration from the runtime type of the mode: every event, every event
            // except the listed ids, or only the listed ids. Any other subtype throws.
            switch (notifyingMode)
            {
                case NotifyAlways notifyAlways:
                    storage.RegisterAlways<ToastAdapter>(this);
                    break;

                case NotifyExcluding notifyExcluding:
                    storage.RegisterExcluding<ToastAdapter>(this, notifyExcluding.EventIdList);
                    break;

                case NotifyIncluding notifyIncluding:
                    storage.RegisterIncluding<ToastAdapter>(this, notifyIncluding.EventIdList);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("notifyingMode");
            }
        }

        protected void DisableNotifying()
        {
            _NotifyingActivationMode = NotifyingActivationMode.ActivatedNone;
            _Storage.GetEventManager().Unregister<ToastAdapter>(this);
        }

        // Event callbacks are only logged. With the heartbeat-only registration, this logs each
        // heartbeat's type.
        public void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            _Logger.Info("OnNotification: " + eventType);
        }

        // Returns quietly when the provider or its condition interface is missing. Any exception
        // is logged and swallowed, so the PluginsStarted handler continues.
        private void InitializeNotificationPluginCondition()
        {
            try
            {
                var notificationPluginCondition = GetNotificationPluginCondition();

                if (notificationPluginCondition == null) { return; }

                _Logger.Info("Subscribe the plugin condition for " + nameof(ISystraySpecificNotificationRequest));

                // Later condition changes call ResendToasts. PluginManager_PluginsStopped removes
                // this handler when the provider stops.
                notificationPluginCondition.PluginConditionChangeHandler += NotificationPluginConditionOnPluginConditionChangeHandler;

                // Called without awaiting. It has an effect only if an earlier drain set _Retry.
                ResendToasts();
            }
            catch (Exception e)
            {
                _Logger.Error("InitializeNotificationPluginCondition: Failed. " + e.Message, e);
            }
        }

        private void NotificationPluginConditionOnPluginConditionChangeHandler(object sender, EventArgs e)
        {
            _Logger.Info("NotificationPluginCondition changed");
            ResendToasts();
        }

        // Runs on a pool thread and blocks on the provider's current condition; only a
        // PluginRunningCondition starts a new drain. Example: Awake finds no provider and sets
        // _Retry. The provider then starts and its condition becomes running. AwakeInternal then
        // sends the items still queued in IToast.
        private Task ResendToasts()
        {
            return Task.Run(() =>
            {
                if (_Retry)
                {
                    var notificationPluginCondition = GetNotificationPluginCondition();

                    if (notificationPluginCondition == null) { return; }

                    if (notificationPluginCondition.CurrentConditionAsync().Result is PluginRunningCondition)
                    {
                        _Logger.Info("NotificationPluginCondition changed. Retry to send the toasts.");

                        AwakeInternal();
                    }
                }
            });
        }

        private void PluginManager_PluginsStopped(object sender, PluginsStoppedEventArgs e)
        {
            // Uses the same guard as the start handler. For this adapter, nothing changes here
            // except a log line.
            if (((PluginStateChangedEventArgs)e)?.ChangedPlugins == null || !((PluginStateChangedEventArgs)e).ChangedPlugins.Any())
            {
                return;
            }

            if (((PluginStateChangedEventArgs)e).ChangedPlugins.OfType<ToastAdapter>().Any())
            {
                _Logger.Info("Adapter plugin Stopped");
            }

            if (((PluginStateChangedEventArgs)e).ChangedPlugins.OfType<ISystraySpecificNotificationRequest>().Any())
            {
                // Looks up the provider again to detach the handler that
                // InitializeNotificationPluginCondition added.
                var notificationPluginCondition = GetNotificationPluginCondition();

                if (notificationPluginCondition == null) { return; }

                _Logger.Info("Unsubscribe the plugin condition for " + nameof(ISystraySpecificNotificationRequest));
                notificationPluginCondition.PluginConditionChangeHandler -= NotificationPluginConditionOnPluginConditionChangeHandler;
            }
        }

        // Returns at once. Delivery happens in the background task that AwakeInternal starts.
        public void Awake()
        {
            AwakeInternal();
        }

        private Task AwakeInternal()
        {
            return Task.Run(() =>
            {
                lock (_LockObj)
                {
                    var notificationPlugin = GetNotificationPlugin();

                    // Returns before the IToast queue is touched, so its items stay queued for the
                    // retry path.
                    if (notificationPlugin == null)
                    {
                        _Logger.Warn("Not able to get BELVEDOR notification plugin");
                        _Retry = true;
                        return;
                    }

                    try
                    {
                        // First throws when no IToast plugin is registered. The catch below logs
                        // that exception, and _Retry is left unchanged.
                        var toastFramework = _Agent.PluginManager.FindPluginsByType(typeof(IToast), PluginResolution.Combine)
                                                                         .First() as IToast;

                        // The list is copied before RemoveAll empties the source queue. From then
                        // on, these items exist only in this local list.
                        var toastNotificationList = new List<ToastNotificationModel>(toastFramework?.GetList());
                        toastFramework?.RemoveAll();
                        _Retry = false;

                        _Logger.Info($"Awake: Get {toastNotificationList.Count} Toast");

                        // Sends each item in turn. SendNotification catches and logs its own
                        // exceptions, so one failing item does not stop the rest.
                        foreach (var toastNotification in toastNotificationList)
                        {
                            SendNotification(notificationPlugin, toastNotification);
                        }
                    }
                    catch (Exception error)
                    {
                        _Logger.Error("Awake Exception: " + error.Message, error);
                    }
                }
            });
        }

        private void SendNotification(ISystraySpecificNotificationRequest notificationPlugin, ToastNotificationModel toastNotification)
        {
            try
            {
                // Read once per item. The value is null if the identity lookup failed, and that
                // null is passed on to the provider.
                var ssid = GetCurrentUserSSID();
                _Logger.Info("Awake: FriendlyName: " + toastNotification.FriendlyName);

                switch (toastNotification)
                {
                    // Action-center toasts are converted to XML and given an end time of local now
                    // plus the model's Expiry, for example now plus ten minutes. The provider's
                    // result, as a string, becomes the toast id. That id is reported to the
                    // contract's responder and cached for acknowledgement.
                    case ActionCenterNotificationModel notification:
                        _Logger.Debug($"Awake: Got: {notification.GetType()}");
                        var xml = new ToastConverter().ToastToXml(notification);
                        var notificationDuration = new NotificationDuration(new DateTimeOffset(DateTime.Now + notification.Expiry), (DateTimeOffset?)null);
                        var notificationTask = notificationPlugin?.NewCustomNotificationAsync(_PluginGuid, _SystrayApplicationId, _SysTrayNotificationPluginId, xml, notificationDuration, ssid);
                        // The responder is resolved from the toast's contract name through
                        // ContractManager. First throws if nothing implements that contract; the
                        // catch below logs it, and the toast is not cached.
                        var responderPlugin = _Agent.PluginManager.FindPluginsByType(ContractManager.GetContract(toastNotification.Contract), PluginResolution.Combine)
                                                 .First() as IToastResponse;
                        // Blocks until the provider returns the new notification's id.
                        var toastId = notificationTask.Result.ToString();
                        responderPlugin?.OnNotificationResponse(toastNotification.Contract, toastNotification.FriendlyName, toastId);

                        lock (notificationList) { notificationList.Add(new Tuple<string, string>(toastId, toastNotification.Contract)); }
                        break;

                    // A removal request carries the id to remove in NotificationId, which must
                    // parse as a Guid. The returned task is not awaited.
                    case ActionCenterRemoveNotificationModel notification:
                        _Logger.Debug($"Awake: Got: {notification.GetType()}");
                        notificationPlugin?.RemoveNotificationAsync(_PluginGuid,
                                                                    _SystrayApplicationId,
                                                                    Guid.Parse(toastNotification.NotificationId),
                                                                    ssid);
                        break;

                    // Dialogs follow the same path as action-center toasts, but they use the
                    // overlay XML, the popup plugin id and a fixed five-second end time.
                    case DialogNotificationModel notification:
                        _Logger.Debug($"Awake: Got: {notification.GetType()}");

                        var overlayXml = new ToastConverter().OverlayToXml(notification);
                        var dialogNotificationDuration = new NotificationDuration(new DateTimeOffset(DateTime.Now + TimeSpan.FromSeconds(_OverlayExpiryInSeconds)), (DateTimeOffset?)null);
                        var dialogNotificationTask = notificationPlugin?.NewCustomPopupAsync(_PluginGuid, _SystrayApplicationId, _SysTrayPopupPluginId, overlayXml, dialogNotificationDuration, ssid);
                        var dialogResponderPlugin = _Agent.PluginManager.FindPluginsByType(ContractManager.GetContract(toastNotification.Contract), PluginResolution.Combine)
                                                          .First() as IToastResponse;
                        var dialogToastId = dialogNotificationTask.Result.ToString();
                        dialogResponderPlugin?.OnNotificationResponse(toastNotification.Contract, toastNotification.FriendlyName, dialogToastId);

                        lock (notificationList) { notificationList.Add(new Tuple<string, string>(dialogToastId, toastNotification.Contract)); }
                        break;

                    // Mirrors the action-center removal, but calls the popup removal API.
                    case DialogRemoveNotificationModel notification:
                        _Logger.Debug($"Awake: Got: {notification.GetType()}");
                        notificationPlugin?.RemoveCustomPopupAsync(_PluginGuid,
                                                                   _SystrayApplicationId,
                                                                   Guid.Parse(toastNotification.NotificationId),
                                                                   ssid);
                        break;
                }
            }
            catch (Exception error)
            {
                _Logger.Error("Exception: " + error.Message, error);
            }
        }

        // Reads the SID string of the current Windows identity inside a delegate run by
        // LogonUser.Execute. Returns null if Execute throws or if no identity is returned.
        private string GetCurrentUserSSID()
        {
            string userSSID = null;
            try
            {
                _ = LogonUser.Execute(() =>
                  {
                      var currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                      userSSID = currentIdentity?.User.Value;
                  });
            }
            catch (Exception error)
            {
                _Logger.Error("Exception: " + error.Message, error);
            }

            return userSSID;
        }

        #region IPluginNotificationHandler
        // Validates the click, starts the contract call on a pool thread, and returns a completed
        // ValueTask. Only the optional protocol URI build runs on the caller's thread.
        public ValueTask NotificationActivated(UserAction userAction, CancellationToken cancellationToken)
        {
            var toastUserActionMetadata = ToastUserActionMetadata.ParseUserActionData(userAction);
            _Logger.Info($"{nameof(NotificationActivated)}: Id:, {toastUserActionMetadata.Guid}, IsDataValid: {toastUserActionMetadata.IsDataValid}, UIPlugin: {toastUserActionMetadata.UIPlugin}, contractName: {toastUserActionMetadata.ContractName}, friendlyName: {toastUserActionMetadata.FriendlyName}, action: {toastUserActionMetadata.Action}, NotificationId: {toastUserActionMetadata.NotificationId}, PluginId: {toastUserActionMetadata.PluginId}, ToastId: {toastUserActionMetadata.ToastId}");

            // Both the contract name and the friendly name are needed to route ActionTriggered. If
            // either is missing, nothing else runs, including the protocol launch.
            if (string.IsNullOrEmpty(toastUserActionMetadata.ContractName) || string.IsNullOrEmpty(toastUserActionMetadata.FriendlyName))
            {
                _Logger.Error($"{nameof(NotificationActivated)}: skip {nameof(IToast.ActionTriggered)} for invalid data");
                return new ValueTask();
            }

            // Invoke Toast contract
            Task.Run(() =>
            {
                try
                {
                    // First throws when no IToast plugin is registered. The catch below logs that
                    // as an ActionTriggered failure.
                    var toastPlugin = _Agent.PluginManager.FindPluginsByType(typeof(IToast), PluginResolution.Combine)
                                           .First() as IToast;

                    if (toastPlugin == null)
                    {
                        _Logger.Error($"{nameof(NotificationActivated)}: Cannot find ToastPlugin");
                        return;
                    }

                    var actionInfoUserInput = new ActionInfoUserInput();

                    // Activation data is added first, so its keys win over user data entries with
                    // the same key.
                    foreach (var data in userAction.ActivationData)
                    {
                        actionInfoUserInput.Add(data.Key, data.Value);
                        _Logger.Debug($"{nameof(NotificationActivated)}: Id: {toastUserActionMetadata.Guid}, {nameof(userAction.ActivationData)}= {data.Key}: {data.Value} ");
                    }

                    foreach (var data in userAction.UserData)
                    {
                        if (!actionInfoUserInput.ContainsKey(data.Key))
                        {
                            // User data values are JSON-encoded strings, so a stored value of
                            // "\"hi\"" becomes hi. Example: ActivationData {choice: ok} with
                            // UserData {choice: "\"no\"", note: "\"hi\""} gives choice=ok and
                            // note=hi. The duplicate choice is only logged.
                            actionInfoUserInput.Add(data.Key, JsonConvert.DeserializeObject<string>(data.Value));
                            _Logger.Debug($"{nameof(NotificationActivated)}: Id: {toastUserActionMetadata.Guid}, {nameof(userAction.UserData)}= {data.Key}: {data.Value} ");
                        }
                        else
                        {
                            _Logger.Debug($"{nameof(NotificationActivated)}: Id: {toastUserActionMetadata.Guid}, {nameof(userAction.UserData)}= {data.Key}: {data.Value} duplicated key");
                        }
                    }

                    // ToastId must parse as a Guid. Otherwise the constructor throws, and neither
                    // ActionTriggered nor telemetry runs.
                    var retValue = toastPlugin.ActionTriggered(new ActionInfo(new Guid(toastUserActionMetadata.ToastId), toastUserActionMetadata.FriendlyName, toastUserActionMetadata.ContractName, toastUserActionMetadata.Action, actionInfoUserInput));

                    _Logger.Info($"{nameof(NotificationActivated)}: {nameof(IToast.ActionTriggered)} return {retValue}");

                    // Telemetry is pushed only after ActionTriggered has returned without
                    // throwing.
                    var telemetryResult = PushNotificationTelemetry(toastUserActionMetadata);
                    _Logger.Info($"{nameof(NotificationActivated)}: PushNotificationTelemetry return {telemetryResult}");
                }
                catch (Exception error)
                {
                    _Logger.Error($"{nameof(NotificationActivated)}: ToastPlugin => {nameof(IToast.ActionTriggered)} Failed", error);
                }
            });

            // Invoke Protocol for UIPlugin
            if (toastUserActionMetadata.UIPlugin != Guid.Empty)
            {
                // GetProtocolPlugin returns null when no protocol plugin is registered, and the
                // launch is then skipped. Result blocks this callback until the URI is
                // built.
                var protocolPlugin = GetProtocolPlugin();
                if (protocolPlugin == null) { return new ValueTask(); }
                var protocol = protocolPlugin.BuildProtocolURI(new ProtocolParameters(toastUserActionMetadata.UIPlugin),
                                                                    new ProtocolInformation() { ProtocolUri = ProtocolUri }).Result;

                _Logger.Debug($"{nameof(NotificationActivated)}: protocol: " + protocol);

                // CallBelvedorProtocol hands the launch to a pool thread, so this line logs as
                // soon as the command is queued.
                CallBelvedorProtocol(protocol);
                _Logger.Info($"{nameof(NotificationActivated)}: protocol has been called");
            }

            return new ValueTask();
        }

        // Logs the acknowledgement, starts the cache lookup in the background without awaiting it,
        // and returns at once.
        public ValueTask NotificationOperationAcknowledged(OperationResult operationResult, CancellationToken cancellationToken)
        {
            _Logger.Info($"{nameof(NotificationOperationAcknowledged)}: ResultType: {operationResult.NotificationOperationType}, PluginId: {operationResult.PluginId}, NotificationId: {operationResult.NotificationId}");
            NotificationOperationAcknowledgedToPlugin(operationResult);

            return new ValueTask();
        }

        private Task NotificationOperationAcknowledgedToPlugin(OperationResult operationResult)
        {
            return Task.Run(() =>
            {
                try
                {
                    List<Tuple<string, string>> tempNotificationList;

                    // Takes a snapshot under the lock so the responder call below runs without
                    // holding it. Entries added meanwhile are not seen by this pass.
                    lock (notificationList) { tempNotificationList = new List<Tuple<string, string>>(notificationList); }

                    var removeNotificationList = new List<Tuple<string, string>>();
                    var isFound = false;

                    // Items are examined in insertion order. Only the matching entry is queued for
                    // removal, so older cached toasts stay until their own acknowledgement.
                    // If no entry matches, nothing is removed.
                    foreach (var noti in tempNotificationList)
                    {
                        // Cached ids come from provider results. An id that is not a Guid makes
                        // Parse throw, which ends this pass in the catch with nothing removed.
                        if (Guid.Parse(noti.Item1) == operationResult.NotificationId)
                        {
                            var responderPlugin = _Agent.PluginManager.FindPluginsByType(ContractManager.GetContract(noti.Item2), PluginResolution.Combine)
                                                            .First() as IToastResponse;
                            // The responder receives the cached id string and the name of the
                            // operation type's enum value.
                            responderPlugin?.OnNotificationOperationAcknowledged(noti.Item1, operationResult.NotificationOperationType.ToString());
                            isFound = true;
                            removeNotificationList.Add(noti);
                            break;
                        }
                    }

                    if (isFound)
                    {
                        lock (notificationList)
                        {
                            // Tuple equality is by value, so Remove drops the first entry with the
                            // same id and contract, even if the live list has changed since the
                            // snapshot.
                            foreach (var noti in removeNotificationList)
                            {
                                _Logger.Debug($"{nameof(NotificationOperationAcknowledgedToPlugin)}: Remove ({noti.Item1}, {noti.Item2}) from cache [{notificationList.Count}]");
                                notificationList.Remove(noti);
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    _Logger.Error($"{nameof(IToastResponse.OnNotificationOperationAcknowledged)}: NotificationId: {operationResult.NotificationId} => {error.Message}");
                }
            });
        }
        #endregion

        // Returns null both when no provider is registered and when the lookup throws.
        // AwakeInternal treats either case as a reason to set _Retry.
        private ISystraySpecificNotificationRequest GetNotificationPlugin()
        {
            try
            {
                return _Agent.PluginManager.FindPluginByType(typeof(ISystraySpecificNotificationRequest), PluginResolution.Combine) as ISystraySpecificNotificationRequest;
            }
            catch (Exception notificationPluginError)
            {
                _Logger.Debug($"{nameof(GetNotificationPlugin)}: Failed to find NotificationPlugin ", notificationPluginError);
                return null;
            }
        }

        // Returns null when the provider is missing, when it lacks the condition interface, or
        // when the lookup throws. Callers treat null as nothing to subscribe to or check.
        private IFrameworkPluginConditionNotification GetNotificationPluginCondition()
        {
            try
            {
                var notificationPlugin = _Agent.PluginManager.FindPluginByType(typeof(ISystraySpecificNotificationRequest), PluginResolution.Combine);

                if (notificationPlugin == null)
                {
                    _Logger.Warn("Cannot find ISystraySpecificNotificationRequest interface");
                    return null;
                }

                var notificationPluginCondition = notificationPlugin as IFrameworkPluginConditionNotification;

                if (!(notificationPlugin is IFrameworkPluginConditionNotification))
                {
                    _Logger.Warn("Cannot find IFrameworkPluginConditionNotification interface");
                }

                return notificationPluginCondition;
            }
            catch (Exception e)
            {
                _Logger.Warn("GetNotificationPluginCondition: Failed to find NotificationPluginCondition. " + e.Message, e);
                return null;
            }
        }

        private INotificationProtocolURI GetProtocolPlugin()
        {
            var protocolPlugin = _Agent.PluginManager.FindPluginByType(typeof(INotificationProtocolURI), PluginResolution.Combine) as INotificationProtocolURI;

            if (protocolPlugin == null)
            {
                _Logger.Warn($"{nameof(GetProtocolPlugin)} failed: INotificationProtocolURI plugin not found");
                return null;
            }

            return protocolPlugin;
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
        }

        // This explicit IContract implementation returns the same state info as the
        // PluginStateInfo property, which may be null.
        PluginStateInfo IContract.GetPluginState()
        {
            return PrivatePluginStateInfo;
        }

        public void OnActivatePlugin()
        {
        }

        public void OnDeactivatePlugin()
        {
        }

        // Builds a record of a single click event. DisplayedTime and EventTime share one UTC
        // instant, so they are equal.
        private Contract.Monitor.NotificationData ConvertToNotificationData(ToastUserActionMetadata toastUserActionMetadata)
        {
            var timeNow = DateTime.UtcNow;

            return new Contract.Monitor.NotificationData()
            {
                Name = toastUserActionMetadata.NotificationName,
                Number = 1,
                Enabled = true,
                Displayed = true,
                ClickOn = toastUserActionMetadata.NotificationClickOn,
                Event = "click",
                OpenTo = toastUserActionMetadata.NotificationOpenTo,
                DisplayedTime = timeNow,
                EventTime = timeNow,
            };
        }

        // Returns the monitor's result. It returns false when the monitor is null, when First
        // finds no IMonitor and throws, or when the push itself throws.
        private bool PushNotificationTelemetry(ToastUserActionMetadata toastUserActionMetadata)
        {
            try
            {
                var monitorPlugin = _Agent.PluginManager.FindPluginsByType(typeof(IMonitor), PluginResolution.Combine).First() as IMonitor;

                if (monitorPlugin == null)
                {
                    _Logger.Error($"PushNotificationTelemetry Failed: {nameof(monitorPlugin)} is null");
                    return false;
                }

                return monitorPlugin.PushNotificationEventData(ConvertToNotificationData(toastUserActionMetadata));
            }
            catch (Exception error)
            {
                _Logger.Error("PushNotificationTelemetry Failed", error);
            }

            return false;
        }

        // Runs cmd.exe from the system directory with start, which treats its first quoted
        // argument as the window title. The empty "" keeps the URI from being taken as that title.
        // Double quotes are stripped first, so x"y becomes /c start "" "xy". The launch runs on a
        // pool thread, and the method returns true without waiting for it.
        private bool CallBelvedorProtocol(string protocol)
        {
            var appPath = Environment.SystemDirectory + "\\cmd.exe";
            var args = "/c start \"\" \"" + protocol?.Replace("\"", string.Empty) + "\"";

            Task.Run(() =>
            {
                _LaunchProcess(appPath, args, true);
            });

            return true;
        }
    }
}
