/*
 * Implements a toast plugin that queues notification models and tracks which toasts are disabled
 * or expire on reboot. It also starts a user-facing UI that drains the queue. Add and the two
 * Remove...ByFriendlyName methods place models in _ToastManager. Depending on
 * ToastSettings.LaunchUi, they then pre-launch a packaged app, wake the adapter plugin or start a
 * protocol through cmd.exe. Disabled names and reboot-expiring names live in _ToastMetadataStore,
 * which also serves as the lock for that state. A global on/off switch comes either from
 * PersistentSetting or, when a registry subkey exists at construction, from a notification
 * preference plugin that is awaited through a ManualResetEvent.
 */
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Operations.CLI;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.ToastAdapter;
using Torritix.Enterprise.Client.Framework.Plugin.Toast.Settings;
using Torritix.Enterprise.Client.Framework.Serialization;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Storage;
using Microsoft.Win32;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Registry = Torritix.Obviria.FrameworkCore.Storage.Registry;
using ILog = Torritix.Obviria.Logger.ILog;
using LogonUser = LorveVan.LogonUser;
using IRegistryLocalMachine = Torritix.Enterprise.Client.Framework.Storage.IRegistryLocalMachine;
using RegistryWrapper = Torritix.Enterprise.Client.Framework.Storage.RegistryWrapper;

namespace Torritix.Enterprise.Client.Framework.Plugin.Toast
{
    /// <summary>
    /// Plugin entry point implementing IToast. The logger, the privilege delegate and the registry
    /// paths are static, while the queue, the metadata store, the launch delegates and the
    /// preference state belong to each instance.
    /// </summary>
    [PluginInfo("2EFF626B-FC2F-4940-A9A9-9890920E22A4", "Toast", Version = "1.0", Description = "Toast Plugin.")]
    public sealed class Toast : Plugin<Toast>, IToast
    {
        // Constants for UwpApp status
        private const bool _UWPApp = true;
        /// <summary>
        /// Number of launch attempts CallBridgeApp makes on its background task. With 2, it tries
        /// once, sleeps 10 seconds, then tries once more, and it skips each try when the queue is
        /// already empty.
        /// </summary>
        private const int _CallBridgeAppRetryCount = 2;

        /// <summary>
        /// LaunchUi value, compared case-insensitively, that selects waking the adapter plugin. It
        /// also makes Add and RemoveNotification skip the package readiness check.
        /// </summary>
        private const string _UUEName = "uue";

        // This magic GUID is taken from the C2.0 client.
        private const string _AdapterPluginId = "183DD02B-285C-4693-BE3E-245F43023353";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Toast));

        /// <summary>
        /// Static delegate used by the Reboot handler, because the handler lambdas are built in a
        /// field initializer and can only reach static members. The second argument is the
        /// privilege name passed alongside the action.
        /// </summary>
        private static readonly Func<Action, string, bool> _LogonUserExecute = LogonUser.Execute;

        /// <summary>
        /// Identifier under which the global preference is read and written through the preference
        /// plugin. It also names the default-settings registry key below.
        /// </summary>
        private static readonly Guid _SystrayUniqueId = new Guid("{827D5FED-4299-4FF0-859B-FB624A41180E}");
        private static readonly string _BelvedorManagerRegisterId = "{45bd6892-af9d-43d1-bddb-abdc62de5521}";

        private static readonly string _TorritixTechHubAgentRegistrationPath = @"SOFTWARE\\TORRITIX\\Torritix TechHub\\AgentRegistration\";

        /// <summary>
        /// The triple braces yield literal braces around the GUID. Since Guid.ToString() writes
        /// lowercase digits without braces, the key ends in {827d5fed-4299-4ff0-859b-fb624a41180e}.
        /// </summary>
        private static readonly string _DefaultNotificationSettingRegistrationPath
            = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\Notification Manager\NotificationPreferenceSettings\{{{0}}}", _SystrayUniqueId);

        private static readonly string _NotificationsUnsubscribedRegName = "NotificationsUnsubscribed";

        /// <summary>
        /// Windows key with one subkey per local user profile.
        /// SetBelvedorGlobalNotificationsEnabledAsync treats the last segment of each subkey path
        /// as a user SID.
        /// </summary>
        private static readonly string _ProfileListRegistrationPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
        
        /// <summary>
        /// Milliseconds a preference read or write waits for the preference plugin to become known
        /// before going ahead anyway.
        /// </summary>
        private static readonly int _WaitBelvedorTimeOut = 3000;
        /// <summary>
        /// Milliseconds allowed for each per-profile SetNotificationPreferenceAsync call, so with
        /// several profiles the total wait grows by up to 30 seconds per profile.
        /// </summary>
        private static readonly int _NotificationPrefTimeout = 30000;

        /// <summary>
        /// Win32 shutdown call used by the Reboot handler. An empty machine name targets the local
        /// computer, and the last argument asks for a restart rather than a power-off.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "InitiateSystemShutdown", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InitiateSystemShutdown(string lpMachineName, string lpMessage, uint dwTimeout, bool bForceAppsClosed, bool bRebootAfterShutdown);

        /// <summary>
        /// Queue of pending toast and removal models that the launched UI drains. The instance also
        /// serves as the lock around Add calls on it.
        /// </summary>
        private readonly IToastManager _ToastManager = new ToastManager();
        /// <summary>
        /// Holds disabled friendly and contract names and the reboot-expiring friendly names, and
        /// is the lock for every access to them. OnStart holds this lock while RemoveNotification
        /// takes the _ToastManager lock, so any code nesting both locks should take them in that
        /// order.
        /// </summary>
        private readonly IToastMetadataStore _ToastMetadataStore = new ToastMetadataStore();

        private readonly Func<string, string, bool, int> _LaunchProcess = LogonUser.LaunchProcess;

        /// <summary>
        /// Reports whether the UI package, named by its package family name, can be launched. Add
        /// and RemoveNotification branch on the returned status.
        /// </summary>
        private readonly Func<string, AppLaunchStatus> _UIPackageChecker = AppxPackageManager.IsAppReadyToLaunch;
        private readonly Func<string, string, bool> _PreLaunchUwpApp = AppxPackageManager.PreLaunchUwpApp;

        private Func<string,string> _GetLocalPathName = ApplicationData.GetLocalPathName;

        /// <summary>
        /// Both paths are resolved once at construction and consumed by ConfigureSettingsFiles when
        /// the plugin starts.
        /// </summary>
        private readonly FileInfo _ToastSettingsConfigurationFile = new FileInfo(ApplicationData.GetLocalPathName(@"Environment\ToastSettings.cfg"));
        private readonly FileInfo _PersistentSettingsConfigurationFile = new FileInfo(ApplicationData.GetLocalPathName("PersistentSettings.cfg"));

        /// <summary>
        /// Kept for later plugin lookups by GUID and by type.
        /// </summary>
        private Torritix.Client.Framework.Interfaces.IAgent _Agent;
        /// <summary>
        /// Used only to test whether the registration subkey exists.
        /// </summary>
        private readonly IRegistryLocalMachine registryWrapper = RegistryWrapper.LocalMachine;

        /// <summary>
        /// Set once in the constructor and never re-read. For the plugin's lifetime it decides
        /// whether the global switch comes from PersistentSetting or from the preference plugin.
        /// </summary>
        private bool _IsBelvedorManagerRegistered = false;
        /// <summary>
        /// Starts unsignalled and is set once the preference plugin is found or reports running.
        /// Readers wait up to _WaitBelvedorTimeOut and then set it themselves, so even a timed-out
        /// wait opens it and only early calls can block.
        /// </summary>
        private ManualResetEvent _BelvedorResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Assigned in OnActivate. The non-registered branch of SetGlobalNotificationsEnabled
        /// dereferences it, so that call needs the plugin activated first.
        /// </summary>
        private IClientAnnunciator _ClientAnnunciator;
        /// <summary>
        /// Either found at construction or assigned from the condition handler. While it is null,
        /// both preference methods throw.
        /// </summary>
        private INotificationPreference _NotificationPreferencePlugin;

        /// <summary>
        /// Maps toast actions to handlers. The first argument is the IToast the handler acts on
        /// (ActionTriggered passes this), and ActionTriggered ignores actions that have no entry.
        /// </summary>
        private readonly Dictionary<GenericToastAction, GenericToastActionHandler> _GenericToastActionHandlerDictionary = 
            new Dictionary<GenericToastAction, GenericToastActionHandler>
            {
                {
                    GenericToastAction.Reboot, (iToast, actionInfo) =>
                    {
                        _Logger.Info("User click reboot on the toast");
                        // Hands the shutdown to the delegate together with the privilege name.
                        // With a zero timeout and bForceAppsClosed false, the restart begins at
                        // once without forcing open applications closed.
                        _LogonUserExecute(() => { InitiateSystemShutdown("", "", 0, false, true); }, "SeShutdownPrivilege");
                    }
                },
                {
                    GenericToastAction.RebootLater, (iToast, actionInfo) =>
                    {
                        // Only logged; this handler changes no state.
                        _Logger.Info("User click reboot later on the toast");
                    }
                },
                {
                    GenericToastAction.Close, (iToast, actionInfo) =>
                    {
                        // The suppression dropdown choice arrives in UserInput keyed by the enum
                        // member's name. A missing entry aborts without disabling anything.
                        if (!actionInfo.UserInput.TryGetValue(GenericToastInputKey.Suppressions.ToString(), out var str))
                        {
                            _Logger.Error("Invalid user input for suppression toast");
                            return;
                        }

                        // The string must parse to a defined member equal to Disable. Any other
                        // name, a combined or undefined value, or a missing match leaves the toast
                        // enabled.
                        if (Enum.TryParse<GenericToastDropdownItemKey>(str, out var t) && Enum.IsDefined(typeof(GenericToastDropdownItemKey), t) && t == GenericToastDropdownItemKey.Disable)
                        {
                            // Tell user selects not to display the message again
                            _Logger.Info($"User selects - Do not display this message again. FriendlyName: {actionInfo.FriendlyName}");
                            // Disables the friendly name persistently and removes its queued
                            // toasts. A null iToast makes this a no-op.
                            iToast?.DisableByFriendlyName(actionInfo.FriendlyName, actionInfo.ContractName);
                        }
                        else
                        {
                            // Tell user selects to continue displaying the message or invalid dropdown item key
                            _Logger.Info($"User selects - Continue to display this message. Or invalid dropdown item key. FriendlyName: {actionInfo.FriendlyName}");
                        }
                    }
                },
            };

        /// <summary>
        /// Reads the registration flag first, because everything else here depends on it. When
        /// registered, the PluginsStarted handler catches a preference plugin that starts later,
        /// while the direct lookup covers one already loaded.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [ExcludeFromCodeCoverage]
        public Toast(Torritix.Client.Framework.Interfaces.IAgent agent) : base(agent)
        {
            _Agent = agent;
            CheckBelvedorManagerRegisteration();

            if (_IsBelvedorManagerRegistered)
            {
                // Each start batch is scanned for a preference plugin that also reports
                // conditions. The handler is subscribed for later changes and invoked once right
                // away, so a plugin that is already running signals immediately.
                _Agent.PluginManager.PluginsStarted += (s, e) =>
                {
                    foreach (IFrameworkPlugin fwPlugin in e.ChangedPlugins)
                    {
                        if (fwPlugin is INotificationPreference)
                        {
                            if (fwPlugin is IFrameworkPluginConditionNotification runningConditionPlugin)
                            {
                                runningConditionPlugin.PluginConditionChangeHandler += PrefCondition_PluginConditionChangeHandler;
                                PrefCondition_PluginConditionChangeHandler(runningConditionPlugin, EventArgs.Empty);
                            }
                        }
                    }
                };

                // A plugin found here signals the event without any check of its running
                // condition.
                _NotificationPreferencePlugin = _Agent.PluginManager.FindPluginByType(typeof(INotificationPreference)) as INotificationPreference;
                if (_NotificationPreferencePlugin != null)
                {
                    _BelvedorResetEvent.Set();
                }
            }
        }

        /// <summary>
        /// Blocks on the sender's current condition. Only when it is a PluginRunningCondition does
        /// it adopt the sender as the preference plugin and release waiters. A sender without the
        /// condition interface yields a null condition and is ignored, and other conditions leave
        /// the existing reference and the event unchanged.
        /// </summary>
        private void PrefCondition_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            var pluginCondition = sender as IFrameworkPluginConditionNotification;
            var condition = pluginCondition?.CurrentConditionAsync().Result;
            if ((condition is PluginRunningCondition))
            {
                _NotificationPreferencePlugin = sender as INotificationPreference;
                _BelvedorResetEvent.Set();
                _Logger.Info($"{nameof(PrefCondition_PluginConditionChangeHandler)}: is belvedor preference plugin ready {_NotificationPreferencePlugin != null}");
            }
        }

        [ExcludeFromCodeCoverage] // since SendMessage calling the potentially unloadable plugin
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new ProxySettingsHandler(Settings.ProxySettings.CreateProxySettings(this)),
            };
        }

        protected override void OnActivate()
        {
            // Resolves the annunciator once, so later activations keep the first instance.
            if (_ClientAnnunciator == null)
            {
                _ClientAnnunciator = CommandRouter.Get<IClientAnnunciator>();
            }
        }

        protected override void OnStart()
        {
            // Settings storage is configured first because the removal path below reads
            // ToastSettings to choose how to launch the UI.
            ConfigureSettingsFiles();

            // Every time TorritixCommandUpdate starts, 
            // targets actions aiming to remove reboot toast from Action Center would be invokved
            lock (_ToastMetadataStore)
            {
                // Each reboot-expiring toast recorded before the restart is queued for removal
                // from the Action Center. Results are not checked and the list is cleared
                // afterwards regardless, so each name gets a single attempt.
                foreach (var rebootToastFriendlyName in _ToastMetadataStore.GetRebootToastFriendlyName())
                {
                    RemoveToastFromActionCenterByFriendlyName(rebootToastFriendlyName);
                }

                _ToastMetadataStore.ClearRebootFriendlyName();
            }
        }



        /// <summary>
        /// Looks up the adapter plugin by its fixed GUID and wakes it. It returns Failed only when
        /// that plugin is absent or is not an IToastAdapter.
        /// </summary>
        private ToastAddRemoveResult AwakeAdapterPlugin()
        {
            Guid pluginGuid = new Guid(_AdapterPluginId);
            IToastAdapter toastAdapter = _Agent.PluginManager.FindPluginByGuid(pluginGuid) as IToastAdapter;
            if (toastAdapter == null)
            {
                _Logger.Error("Cannot get adapter plugin");
                return ToastAddRemoveResult.Failed;
            }

            toastAdapter.Awake();

            return ToastAddRemoveResult.Ok;
        }

        /// <summary>
        /// Removal is requested by queuing a removal model for the UI, not by deleting a queued
        /// entry. The contract and notification id are optional and go into the model as given.
        /// </summary>
        public ToastAddRemoveResult RemoveToastFromActionCenterByFriendlyName(
            string friendlyName,
            string contract = null,
            string notificationId = null)
        {
            return RemoveNotification(new ActionCenterRemoveNotificationModel(friendlyName, contract, notificationId));
        }

        public ToastAddRemoveResult RemoveOverlayDialogByFriendlyName(
            string friendlyName,
            string contract = null,
            string notificationId = null)
        {
            return RemoveNotification(new DialogRemoveNotificationModel(friendlyName, contract, notificationId));
        }

        /// <summary>
        /// Shared removal path: it validates the model, checks UI readiness, queues the model and
        /// launches the UI to act on it. Only the two removal model types are accepted, and an
        /// empty friendly name fails before any check.
        /// </summary>
        private ToastAddRemoveResult RemoveNotification(ToastNotificationModel toastNotificationModel)
        {
            if (string.IsNullOrEmpty(toastNotificationModel.FriendlyName))
            {
                _Logger.Warn($"{nameof(RemoveNotification)}: friendly name is empty");
                return ToastAddRemoveResult.Failed;
            }

            if (toastNotificationModel is ActionCenterRemoveNotificationModel == false
                && toastNotificationModel is DialogRemoveNotificationModel == false)
            {
                return ToastAddRemoveResult.Failed;
            }

            try
            {
                // Check that UI package is ready
                if (string.Compare(ToastSettings.LaunchUi, _UUEName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // Only OkToLanuch lets removal continue. FIDA maps to its own result so
                    // callers can tell a UI that is not ready yet from a failure, and every other
                    // status is Failed.
                    switch (_UIPackageChecker((string)ToastSettings.PackageFamilyName))
                    {
                        case AppLaunchStatus.OkToLanuch:
                            break;

                        case AppLaunchStatus.FIDA:
                            return ToastAddRemoveResult.UiNotReadyDuringFIDA;

                        default:
                            return ToastAddRemoveResult.Failed;
                    }
                }

                lock (_ToastManager)
                {
                    // When the manager rejects the model, nothing is launched and the method falls
                    // through to Failed.
                    if (_ToastManager.Add(toastNotificationModel))
                    {
                        // An empty LaunchUi, compared exactly, pre-launches the package by its
                        // application user model ID. The ID is the family name, '!' and the
                        // application id, e.g. Family_abc!App.
                        if ((string)ToastSettings.LaunchUi == "")
                        {
                            // Launching the first UWP

                            return
                                _PreLaunchUwpApp(
                                    (string)ToastSettings.PackageFamilyName + "!" + (string)ToastSettings.ApplicationId,
                                    (string)ToastSettings.UwpLaunchArgs)
                                    ? ToastAddRemoveResult.Ok
                                    : ToastAddRemoveResult.Failed;
                        }
                        else
                        {
                            // Any LaunchUi other than empty or uue is treated as a protocol and
                            // started through CallBridgeApp, which reports Ok as soon as the
                            // background launch is scheduled.
                            if (string.Compare(ToastSettings.LaunchUi, _UUEName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // WA to bypass call back to protocol handler

                                return AwakeAdapterPlugin(); 
                            }

                            // New Protocol handler implementation

                            return
                                CallBridgeApp((string)ToastSettings.LaunchUi)
                                ? ToastAddRemoveResult.Ok
                                : ToastAddRemoveResult.Failed;
                        }
                    }
                }

                return ToastAddRemoveResult.Failed;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading settings or checking the package, is
                // logged and reported as Failed.
                _Logger.Error("RemoveToastFromActionCenterByFriendlyName: Unexpected behavior, Exception Message: " + ex.Message);
            }

            return ToastAddRemoveResult.Failed;
        }

        public IReadOnlyCollection<ToastNotificationModel> GetList()
        {
            // Returns the manager's list without taking the _ToastManager lock.
            return _ToastManager.GetList();
        }

        public ToastAddRemoveResult Add(ToastNotificationModel toast)
        {
            try
            {
                lock (_ToastMetadataStore)
                {
                    // Validation and filtering run under the metadata lock, in this order: null
                    // toast, empty friendly name or contract, global notifications off, then a
                    // disabled friendly or contract name. Each case returns Failed before anything
                    // is queued, and the global check can block on the preference plugin while the
                    // lock is held.
                    if (toast == null || string.IsNullOrEmpty(toast.FriendlyName) || string.IsNullOrEmpty(toast.Contract))
                    {
                        return ToastAddRemoveResult.Failed;
                    }

                    if (!GetGlobalNotificationsEnabled())
                    {
                        return ToastAddRemoveResult.Failed;
                    }

                    if (_ToastMetadataStore.IsDisabledFriendlyNameInHashSet(toast.FriendlyName))
                    {
                        return ToastAddRemoveResult.Failed;
                    }

                    if (_ToastMetadataStore.IsDisabledContractNameInHashSet(toast.Contract))
                    {
                        return ToastAddRemoveResult.Failed;
                    }
                }

                // Unlike RemoveNotification, only Failed and NotInstalled reject the toast here.
                // Other statuses such as FIDA still queue it but skip the launch below, so the
                // method then returns Failed while the toast stays queued.
                var uiStatus = AppLaunchStatus.OkToLanuch;
                if (string.Compare(ToastSettings.LaunchUi, _UUEName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    uiStatus = _UIPackageChecker((string)ToastSettings.PackageFamilyName);
                    if (uiStatus == AppLaunchStatus.Failed || uiStatus == AppLaunchStatus.NotInstalled)
                    {
                        return ToastAddRemoveResult.Failed;
                    }
                }

                lock (_ToastMetadataStore)
                {
                    // Reboot-expiring toasts are recorded before queuing so OnStart can remove
                    // them after a restart. The name is recorded even if the manager then rejects
                    // the toast.
                    if (toast is ActionCenterNotificationModel actionCenterNotificationModel
                            && actionCenterNotificationModel.ExpiresOnReboot)
                    {
                        _ToastMetadataStore.AddRebootToastFriendlyName(toast.FriendlyName);
                    }
                }

                var addedResult = false;
                lock (_ToastManager)
                {
                    addedResult = _ToastManager.Add(toast);
                }

                if (addedResult && uiStatus == AppLaunchStatus.OkToLanuch) // If UI is ready and the toasts is successfully queued, try to launch the app
                {
                    _Logger.Info($"ToastSettings.LaunchUi: {ToastSettings.LaunchUi}");
                    // Same launch choice as RemoveNotification: an empty LaunchUi pre-launches the
                    // package, uue wakes the adapter, and anything else is started as a protocol.
                    if ((string)ToastSettings.LaunchUi == "")
                    {
                        // Launching the first UWP
                        return
                            _PreLaunchUwpApp(
                                (string)ToastSettings.PackageFamilyName + "!" + (string)ToastSettings.ApplicationId,
                                (string)ToastSettings.UwpLaunchArgs)
                                ? ToastAddRemoveResult.Ok
                                : ToastAddRemoveResult.Failed;
                    }
                    else
                    {
                        if (string.Compare(ToastSettings.LaunchUi, _UUEName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // WA to bypass call back to protocol handler

                            return AwakeAdapterPlugin();
                        }

                        // New Protocol handler implementation

                        return
                            CallBridgeApp((string)ToastSettings.LaunchUi)
                            ? ToastAddRemoveResult.Ok
                            : ToastAddRemoveResult.Failed;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in GetGlobalNotificationsEnabled surfaces here as an
                // AggregateException from Result and yields Failed.
                _Logger.Error("Add: Unexpected behavior encountered", ex);
            }

            return ToastAddRemoveResult.Failed;
        }

        public bool RemoveById(Guid id)
        {
            // Delegates directly, without taking the _ToastManager lock.
            return _ToastManager.RemoveById(id);
        }

        public bool RemoveByContractName(string contractName)
        {
            // Removes each queued toast with the contract. The result is true when nothing matches
            // and otherwise reflects only the last RemoveById call.
            if (string.IsNullOrEmpty(contractName))
            {
                _Logger.Warn($"{nameof(RemoveByContractName)}: contract name is empty");
                return false;
            }

            bool result = true;
            foreach (var toast in _ToastManager.GetListByContractName(contractName))
            {
                result = _ToastManager.RemoveById(toast.Id);
            }

            return result;
        }

        public bool RemoveAll()
        {
            return _ToastManager.RemoveAll();
        }

        /// <summary>
        /// Routes a user action one of three ways. A friendly name naming a RebootToastType drops
        /// the reboot record and runs the handler for the action. Otherwise, an action naming a
        /// GenericToastAction runs its handler, and anything else goes to the contract registered
        /// under ContractName. The leading-digit checks stop numeric strings, which Enum.TryParse
        /// accepts, from mapping to enum values, so a FriendlyName of "2" is never treated as a
        /// reboot toast.
        /// </summary>
        public bool ActionTriggered(ActionInfo actionInfo)
        {
            bool result = true;

            if (!string.IsNullOrEmpty(actionInfo.FriendlyName)
                && !char.IsDigit(actionInfo.FriendlyName.First())
                && Enum.TryParse<RebootToastType>(actionInfo.FriendlyName, out var t)
                && Enum.IsDefined(typeof(RebootToastType), t))
            {
                lock (_ToastMetadataStore)
                {
                    // Removed before the action is parsed, so even an unparsable action clears the
                    // record and OnStart will not remove this toast after a restart.
                    _ToastMetadataStore.RemoveRebootToastFriendlyName(actionInfo.FriendlyName);
                }

                // This parse has no IsDefined check, so an undefined numeric value finds no
                // handler and the method returns true without acting.
                if (!Enum.TryParse<GenericToastAction>(actionInfo.Action, out var rebootAction))
                {
                    _Logger.Error("ActionTriggered: Invalid Reboot action");
                    return false;
                }

                if (_GenericToastActionHandlerDictionary.TryGetValue(rebootAction, out var handler))
                {
                    handler.Invoke(this, actionInfo);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(actionInfo.Action)
                    && !char.IsDigit(actionInfo.Action.First())
                    && Enum.TryParse<GenericToastAction>(actionInfo.Action, out var action)
                    && Enum.IsDefined(typeof(GenericToastAction), action))
                {
                    if (_GenericToastActionHandlerDictionary.TryGetValue(action, out var handler))
                    {
                        handler.Invoke(this, actionInfo);
                    }
                }
                else
                {
                    try
                    {
                        Type type = ContractManager.GetContract(actionInfo.ContractName);
                        // Calls CommandRouter.Get<T> through reflection with the resolved contract
                        // type and passes the action to the result if it implements IContract. An
                        // unknown contract name is skipped and still returns true.
                        if (type != null)
                        {
                            (typeof(IPluginCommandRouter).GetMethod("Get").MakeGenericMethod(type).Invoke(CommandRouter, null) as IContract)?.OnUserAction(actionInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Apart from an unparsable reboot action, this is the only way the method
                        // returns false.
                        _Logger.Error("ActionTriggered: Error", ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        public bool DisableByFriendlyName(string friendlyName, string contractName)
        {
            // Records the name as disabled and drops every queued toast with that friendly name.
            // The return value is the store's add result, not whether any toast was removed.
            if (string.IsNullOrEmpty(friendlyName) || string.IsNullOrEmpty(contractName))
            {
                _Logger.Warn($"{nameof(DisableByFriendlyName)}: friendly name: {friendlyName} or contract name: {contractName} is empty");
                return false;
            }

            lock (_ToastMetadataStore)
            {
                bool result = _ToastMetadataStore.AddDisabledFriendlyName(friendlyName, contractName);
                foreach (var toast in _ToastManager.GetListByFriendlyName(friendlyName))
                {
                    _ToastManager.RemoveById(toast.Id);
                }

                return result;
            }
        }

        public bool DisableByFriendlyNames(List<Tuple<string, string>> friendlyNamesWithContract)
        {
            // Validates every pair before touching the store, so one empty name aborts the whole
            // batch with nothing changed.
            foreach (var pair in friendlyNamesWithContract)
            {
                if (string.IsNullOrEmpty(pair.Item1) || string.IsNullOrEmpty(pair.Item2))
                {
                    _Logger.Warn($"{nameof(DisableByFriendlyNames)}: found empty friendly name: {pair.Item1} or empty contract name: {pair.Item2}, aborting the action");
                    return false;
                }
            }

            lock (_ToastMetadataStore)
            {
                bool result = _ToastMetadataStore.AddDisabledFriendlyNames(friendlyNamesWithContract);
                foreach (var pair in friendlyNamesWithContract)
                {
                    foreach (var toast in _ToastManager.GetListByFriendlyName(pair.Item1))
                    {
                        _ToastManager.RemoveById(toast.Id);
                    }
                }

                return result;
            }
        }

        public bool DisableByContractName(string contractName)
        {
            // Same pattern as DisableByFriendlyName for a whole contract. While it stays disabled,
            // Add rejects any toast with this contract.
            if (string.IsNullOrEmpty(contractName))
            {
                _Logger.Warn($"{nameof(DisableByContractName)}: contract name is empty");
                return false;
            }

            lock (_ToastMetadataStore)
            {
                bool result = _ToastMetadataStore.AddDisabledContractName(contractName);
                foreach (var toast in _ToastManager.GetListByContractName(contractName))
                {
                    _ToastManager.RemoveById(toast.Id);
                }

                return result;
            }
        }

        public bool EnableByFriendlyName(string friendlyName)
        {
            // Only clears the disabled mark: toasts removed while it was disabled are not
            // restored, and later Add calls for the name are accepted again.
            if (string.IsNullOrEmpty(friendlyName))
            {
                _Logger.Warn($"{nameof(EnableByFriendlyName)}: friendly name is empty");
                return false;
            }

            lock (_ToastMetadataStore)
            {
                return _ToastMetadataStore.RemoveDisabledFriendlyName(friendlyName);
            }
        }

        public bool EnableByFriendlyNames(List<string> friendlyNames)
        {
            // Checks every name first, so an empty entry aborts the batch before the store
            // changes.
            foreach (var name in friendlyNames)
            {
                if (string.IsNullOrEmpty(name))
                {
                    _Logger.Warn($"{nameof(EnableByFriendlyNames)}: found empty friendlyname, aborting the action");
                    return false;
                }
            }

            lock (_ToastMetadataStore)
            {
                return _ToastMetadataStore.RemoveDisabledFriendlyNames(friendlyNames);
            }
        }

        public bool EnableAllFriendlyNamesByContractName(string contractName)
        {
            // Goes through the store's lookup of friendly names recorded with the contract, which
            // is separate from the contract-level mark cleared by EnableByContractName.
            if (string.IsNullOrEmpty(contractName))
            {
                _Logger.Warn($"{nameof(EnableAllFriendlyNamesByContractName)}: contract name is empty");
                return false;
            }

            lock (_ToastMetadataStore)
            {
                return _ToastMetadataStore.RemoveDisabledFriendlyNamesByContractName(contractName);
            }
        }

        public bool EnableByContractName(string contractName)
        {
            if (string.IsNullOrEmpty(contractName))
            {
                _Logger.Warn($"{nameof(EnableByContractName)}: contract name is empty");
                return false;
            }

            lock (_ToastMetadataStore)
            {
                return _ToastMetadataStore.RemoveDisabledContractName(contractName);
            }
        }

        public bool EnableAll()
        {
            // Clears both disabled sets and always returns true. Reboot-toast records are left
            // untouched.
            _Logger.Info($"{nameof(EnableAll)}: Invoked");
            lock (_ToastMetadataStore)
            {
                _ToastMetadataStore.ClearDisabledFriendlyName();
                _ToastMetadataStore.ClearDisabledContractName();
                return true;
            }
        }

        public List<string> GetAllDisabledFriendlyName()
        {
            // Each getter reads under the metadata lock and returns whatever list the store hands
            // back.
            lock (_ToastMetadataStore)
            {
                return _ToastMetadataStore.GetDisabledFriendlyName();
            }
        }

        public List<string> GetAllDisabledContractName()
        {
            lock (_ToastMetadataStore)
            {
                return _ToastMetadataStore.GetDisabledContractName();
            }
        }

        public List<string> GetAllDisabledFriendlyNameByContractName(string contractName)
        {
            lock (_ToastMetadataStore)
            {
                return _ToastMetadataStore.GetDisabledFriendlyNameByContractName(contractName);
            }
        }

        private void CheckBelvedorManagerRegisteration()
        {
            // Registration is detected by the presence of the subkey alone, not by any value
            // inside it.
            _IsBelvedorManagerRegistered = registryWrapper
                .SubKeyExists(_TorritixTechHubAgentRegistrationPath + _BelvedorManagerRegisterId);
            _Logger.Info($"{nameof(CheckBelvedorManagerRegisteration)}: is belvedor manager registerd: {_IsBelvedorManagerRegistered}");
        }

        public bool GetGlobalNotificationsEnabled()
        {
            // Chooses the source of the global switch by the registration flag. On the preference
            // path, Result blocks the caller and rethrows a failure as an AggregateException.
            if (_IsBelvedorManagerRegistered)
            {
                return GetBelvedorGlobalNotificationsEnabledAsync().Result;
            }
            return PersistentSetting.GlobalNotification;
        }

        public void SetGlobalNotificationsEnabled(bool enabled)
        {
            // The registered branch calls the async method without awaiting it. That method
            // contains no await, so it runs to completion on the caller's thread, including every
            // per-profile wait, and an exception it throws stays in the discarded task. The other
            // branch stores the value and announces the change with old and new values, which
            // needs OnActivate to have run.
            if (_IsBelvedorManagerRegistered)
            {
                SetBelvedorGlobalNotificationsEnabledAsync(enabled);
            }
            else
            {
                var previous = PersistentSetting.GlobalNotification;
                PersistentSetting.GlobalNotification = enabled;
                _ClientAnnunciator.SendMessage(new SettingsChangedMessage(typeof(IToast), new List<ChangedSettings>
                    {
                        new ChangedSettings(new SettingsName("IToast.GlobalNotification"), previous, enabled)
                    }));
            }
        }

        private async Task<bool> GetBelvedorGlobalNotificationsEnabledAsync()
        {
            // Waits briefly for the preference plugin, then reads the preference for the active
            // session's user SID. When no preference is stored, the default of true is returned,
            // and any failure is logged and rethrown.
            var flag = true;
            try
            {
                _BelvedorResetEvent.WaitOne(_WaitBelvedorTimeOut);
                // Set right after waiting, so a timed-out wait also opens the event and later
                // calls go straight through.
                _BelvedorResetEvent.Set();

                uint sessionId = Platform.Instance.GetActiveUserSessionId();
                string userSid = Platform.Instance.GetSidFromSessionId(sessionId);

                _Logger.Debug($"{nameof(GetBelvedorGlobalNotificationsEnabledAsync)}: userSid: {userSid}, userSessionId: {sessionId}");

                if (_NotificationPreferencePlugin == null)
                    throw new Exception($"{nameof(GetBelvedorGlobalNotificationsEnabledAsync)}: Notification preference plugin is null");

                // Existence is checked first so a user without a stored preference gets the
                // enabled default instead of a call to the getter.
                if (await _NotificationPreferencePlugin.NotificationPreferenceExistsAsync(userSid, _SystrayUniqueId,
                    NotificationPriority.Normal))
                {
                    flag = await _NotificationPreferencePlugin.GetNotificationPreferenceAsync(userSid, _SystrayUniqueId,
                        NotificationPriority.Normal);
                }
                else
                {
                    _Logger.Info($"{nameof(GetBelvedorGlobalNotificationsEnabledAsync)}: Notification preference does not exist");
                }

            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(GetBelvedorGlobalNotificationsEnabledAsync)}: Currently the belvedor preference plugin is unavailable", e);
                throw e;
            }
            return flag;
        }

        private async Task SetBelvedorGlobalNotificationsEnabledAsync(bool enabled)
        {
            // Writes the default used for user settings created later, then sets the preference
            // for every profile SID under ProfileList. Per-profile failures are logged and
            // skipped; only a missing plugin or a failure outside the loop is rethrown.
            try
            {
                _BelvedorResetEvent.WaitOne(_WaitBelvedorTimeOut);
                _BelvedorResetEvent.Set();

                if (_NotificationPreferencePlugin == null)
                    throw new Exception($"{nameof(SetBelvedorGlobalNotificationsEnabledAsync)}: Notification preference plugin is null");

                // Modifying the default notificatioon subscription setting to include new user settings created later
                Registry.SetValue(Path.Combine(_DefaultNotificationSettingRegistrationPath, _NotificationsUnsubscribedRegName), enabled ? 1 : 2, RegistryValueKind.DWord);

                Registry.EnumerateKeys(_ProfileListRegistrationPath).ToList()
                .ForEach(key => 
                {
                    try
                    {
                        // The SID is the last segment of the enumerated key path, e.g.
                        // ...\ProfileList\S-1-5-18 gives S-1-5-18, and an empty segment skips the
                        // profile.
                        var userSid = key.Split('\\').LastOrDefault();
                        if (string.IsNullOrEmpty(userSid))
                        {
                            _Logger.Debug($"{nameof(SetBelvedorGlobalNotificationsEnabledAsync)}: {key} sid is empty");
                            return;
                        }
                        _Logger.Debug($"{nameof(SetBelvedorGlobalNotificationsEnabledAsync)}: userSid: {userSid}, enabled: {enabled}");

                        var task = _NotificationPreferencePlugin.SetNotificationPreferenceAsync(userSid, _SystrayUniqueId,
                                NotificationPriority.Normal, enabled);
                        // Each profile waits up to 30 seconds. A timeout raises no error, so the
                        // loop moves on while that task may still be running.
                        task.Wait(_NotificationPrefTimeout);
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"{nameof(SetBelvedorGlobalNotificationsEnabledAsync)}: Failed to set notification preference. {e.Message}", e);
                    }
                });
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(SetBelvedorGlobalNotificationsEnabledAsync)}: Currently the belvedor preference plugin is unavailable. {e.Message}", e);
                throw e;
            }
        }

        private bool CallBridgeApp(string protocol)
        {
            // Always returns true: the launch runs on a background task that starts the protocol
            // via cmd /c start up to twice, 10 seconds apart. An attempt is skipped when the queue
            // is already empty, so a UI that has drained the queue is not started again.
            string appPath = Environment.SystemDirectory + "\\cmd.exe";
            string args = "/c start " + protocol;

            Task.Run(() =>
            {
                for (int i = 0; i < _CallBridgeAppRetryCount; i++)
                {
                    if (_ToastManager.GetCount() > 0)
                    {
                        _LaunchProcess(appPath, args, true);
                    }

                    if (i < _CallBridgeAppRetryCount - 1)
                    {
                        Thread.Sleep(10000); // Intentional Sleep 10S
                    }
                }
            });

            return true;
        }

        private void ConfigureSettingsFiles()
        {
            try
            {
                // Binds PersistentSetting to an XML file store and loads ToastSettings into memory
                // from its own file. Any exception is swallowed, so OnStart still performs the
                // reboot-toast cleanup.
                ConfigManager.Configure(
                    typeof(PersistentSetting),
                    new FirstReadLastWriteSelector(
                        new XmlFileStorage(_PersistentSettingsConfigurationFile.FullName)),
                    true);

                Xml.ConfigureInMemoryStorage<ToastSettings>(_ToastSettingsConfigurationFile.FullName);

                _Logger.Debug("Settings file configured.");
            }
            catch
            {
            }
        }
    }
}
