/*
 * Combines several VoIP application monitors into one plugin-wide meeting state, and forwards
 * their button, chat and state events to clients. On start it uses reflection to find the
 * non-public IVoipApplication classes in its own assembly, creates one of each and subscribes to
 * their events. On stop it unsubscribes from, disposes and forgets them. Initialize and
 * UnInitialize count references, so the applications are initialized by the first caller and
 * uninitialized after the last one leaves. Each meeting-state event recomputes the aggregate under
 * _MeetingStateLock and makes the single app in a call _ActiveApplication, which the button and
 * chat members then target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Client.Framework.Interfaces;

namespace RalveZa.Plugin.VoipAppsPlugin
{
    [PluginInfo("FD5463B3-0A94-440E-A7B0-B4105504FBBA", "VoipApps", Version = "1.0", Description = "Voip Applications (Zoom, Teams, Webex) Plugin.")]
    public sealed class VoipApps : Plugin<VoipApps>, IVoipApps
    {
        #region Floger
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(VoipApps));
        #endregion

        #region fields
        /// <summary>
        /// Non-null only while exactly one application is in a call. It is cleared when no
        /// application or several are in a call.
        /// </summary>
        private IVoipApplication _ActiveApplication = null;
        private List<IVoipApplication> _VoipApplications = new List<IVoipApplication>();
        private readonly object _MeetingStateLock = new object();

        /// <summary>
        /// Aggregate state across all applications. It is written only by
        /// Application_MeetingStateChanged under _MeetingStateLock.
        /// </summary>
        private MeetingState _MeetingState = MeetingState.NoVoipApps;
        /// <summary>
        /// Number of outstanding Initialize calls not yet matched by UnInitialize. It is guarded by
        /// _ReferenceLock.
        /// </summary>
        private uint _ReferenceCount = 0;
        private object _ReferenceLock = new object();
        #endregion

        #region ctor
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public VoipApps(IAgent agent)
            : base(agent)
        {
        }
        #endregion

        #region PluginPrinciple

        protected override void OnStart()
        {
            base.OnStart();

            // Binds PersistentSettings to its file before any application can raise an event that
            // reads or writes the toast counter.
            PreparePersistentSettingsFile();

            // Only classes that are non-public and assignable to IVoipApplication are created.
            // Each needs a constructor that Activator.CreateInstance(Type) can call without
            // arguments.
            foreach (var type in (Assembly.GetAssembly(GetType()).GetTypes().Where((p) => { return p.IsClass && !p.IsPublic && typeof(IVoipApplication).IsAssignableFrom(p); })))
            {
                IVoipApplication application = Activator.CreateInstance(type) as IVoipApplication;
                _VoipApplications.Add(application);

                // Five handlers are attached here. OnStop must detach the same five before
                // disposing, so that a disposed application can no longer call back into the
                // plugin.
                application.MeetingStateChanged += Application_MeetingStateChanged;
                application.ButtonPressed += Application_ButtonPressed;
                application.ButtonVisibilityChanged += Application_ButtonVisibilityChanged;
                application.ChatMessageChanged += Application_ChatMsgChanged;
                application.VoipAppStateChanged += AppInstance_VoipAppStateChanged;
            }

        }

        protected override void OnStop()
        {
            base.OnStop();

            foreach (var application in _VoipApplications)
            {
                application.MeetingStateChanged -= Application_MeetingStateChanged;
                application.ButtonPressed -= Application_ButtonPressed;
                application.ButtonVisibilityChanged -= Application_ButtonVisibilityChanged;
                application.ChatMessageChanged -= Application_ChatMsgChanged;
                application.VoipAppStateChanged -= AppInstance_VoipAppStateChanged;
                application.Dispose();
            }

            // Clearing the list lets a later OnStart discover the applications again without
            // keeping stale instances.
            _VoipApplications.Clear();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            PluginStateInfo = Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo.Busy;
        }

        #endregion

        #region IVoipApps
        public bool Initialize()
        {
            lock (_ReferenceLock)
            {
                // Only the first caller initializes the applications. For example, two Initialize
                // calls leave the count at 2, with the applications initialized once.
                if (_ReferenceCount == 0)
                {
                    _VoipApplications.ForEach((app) => { app.Initialize(); });
                }

                _ReferenceCount += 1;
                _Logger.Info($"Initialize _ReferenceCount:{_ReferenceCount}");
            }

            return true;
        }

        public bool UnInitialize()
        {
            lock (_ReferenceLock)
            {
                // An unmatched call leaves the count at zero and returns false, rather than
                // wrapping the unsigned counter.
                if (_ReferenceCount == 0)
                {
                    _Logger.Warn($"UnInitialize _ReferenceCount:{_ReferenceCount} should not less than zero.");
                    return false;
                }

                _ReferenceCount -= 1;
                _Logger.Info($"UnInitialize _ReferenceCount:{_ReferenceCount}");

                // Applications are uninitialized only when the last reference is released.
                // Continuing the example, the first UnInitialize drops the count to 1 and the
                // applications stay up, and the second drops it to 0 and uninitializes them.
                if (_ReferenceCount == 0)
                {
                    _VoipApplications.ForEach((app) => { app.UnInitialize(); });
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the result per provider. The result is empty when onlyActiveApp is true and
        /// there is no active application, or when no application is in a matching state.
        /// </summary>
        public IReadOnlyDictionary<VoipAppProvider, bool> SetButtonOn(ButtonID buttonId, bool buttonOn, bool onlyActiveApp = true, string TelemetryProvider = "")
        {
            ClientPermission.Demand(ClientPermissionLevel.Consumer);

            Dictionary<VoipAppProvider, bool> ret = new Dictionary<VoipAppProvider, bool>();
            if (onlyActiveApp)
            {
                if (null != _ActiveApplication)
                {
                    ret.Add(_ActiveApplication.Provider, _ActiveApplication.SetButtonOn(buttonId, buttonOn));
                    _Logger.Info($"SetButtonOn ActiveApplication:{_ActiveApplication.Provider}, buttonId:{buttonId}, buttonOn:{buttonOn}");

                    // A false result means the application did not apply the change. SyncUpState
                    // asks it to refresh its state, so later reads reflect the real button state.
                    if (!ret[_ActiveApplication.Provider])
                    {
                        _Logger.Info("SetButtonOn failed, sync up state with conference app.");
                        _ActiveApplication.SyncUpState();
                    }
                }
                else
                {
                    _Logger.Warn($"SetButtonOn No ActiveApplication");
                }
            }
            else
            {
                // Covers applications in InMutilMeeting or InMeetingAlone. Providers must be
                // distinct across applications, because Dictionary.Add throws on a repeated key.
                _VoipApplications.ForEach((app) =>
                {
                    if (app.MeetingState == MeetingState.InMutilMeeting
                        || app.MeetingState == MeetingState.InMeetingAlone)
                    {
                        ret.Add(app.Provider, app.SetButtonOn(buttonId, buttonOn));

                        if (!ret[app.Provider])
                        {
                            _Logger.Info("SetButtonOn failed, sync up state with conference app.");
                            app.SyncUpState();
                        }
                    }
                });
                _Logger.Info($"SetButtonOn all applications, buttonId:{buttonId}, buttonOn:{buttonOn}");
            }

            return ret;
        }

        /// <summary>
        /// Reads the cached button states of the target applications. A provider appears in the
        /// result only when its state table contains buttonId.
        /// </summary>
        public IReadOnlyDictionary<VoipAppProvider, bool> GetButtonOn(ButtonID buttonId, bool onlyActiveApp = true)
        {
            Dictionary<VoipAppProvider, bool> ret = new Dictionary<VoipAppProvider, bool>();
            if (onlyActiveApp)
            {
                if (null != _ActiveApplication)
                {
                    ButtonState buttonState;
                    if (_ActiveApplication.GetButtonsState().TryGetValue(buttonId, out buttonState))
                    {
                        ret.Add(_ActiveApplication.Provider, buttonState.On);
                    }
                    _Logger.Info($"GetButtonOn ActiveApplication:{_ActiveApplication.Provider}, buttonId:{buttonId}, buttonOn:{buttonState.On}");
                }
                else
                {
                    _Logger.Warn($"GetButtonOn No ActiveApplication");
                }
            }
            else
            {
                _VoipApplications.ForEach((app) =>
                {
                    if (app.MeetingState == MeetingState.InMutilMeeting
                        || app.MeetingState == MeetingState.InMeetingAlone)
                    {
                        ButtonState buttonState;

                        //not neccessary to SyncUpState, since GetButtonOn/SetButtonOn will return right value in these states.
                        if (app.GetButtonsState().TryGetValue(buttonId, out buttonState))
                        {
                            ret.Add(app.Provider, buttonState.On);
                            _Logger.Info($"GetButtonOn  applications:{app.Provider}, buttonId:{buttonId}, buttonOn:{buttonState.On}");
                        }
                    }
                    else
                    {
                        _Logger.Warn($"GetButtonOn application:{app.Provider}, state:{app.MeetingState}");
                    }
                });
            }

            return ret;
        }

        /// <summary>
        /// Returns the aggregate under the same lock the event handlers use to write it, so readers
        /// never see a state that is only partly updated.
        /// </summary>
        public MeetingState GetMeetingState()
        {
            lock (_MeetingStateLock)
            {
                _Logger.Info($"GetMeetingState MeetingState:{_MeetingState}");
                return _MeetingState;
            }

        }

        public IReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState()
        {
            // Returns null when no single application is active.
            return _ActiveApplication?.GetButtonsState();
        }

        public bool IsVoipAppsAvailable()
        {
            // False when no application was discovered or none is in VoipAppState.RunningNormal.
            return _VoipApplications.Any((app) => { return VoipAppState.RunningNormal == app.State; });
        }

        /// <summary>
        /// Forwards a button event when the sender is an application in InMeetingMain. Otherwise it
        /// forwards the event only when its provider matches the active application, and drops it
        /// in every other case.
        /// </summary>
        private void Application_ButtonPressed(object sender, ButtonPressEventArgs e)
        {
            lock (_MeetingStateLock)
            {
                var application = sender as IVoipApplication;
                if (null == application || application.MeetingState != MeetingState.InMeetingMain)
                {
                    if (null == _ActiveApplication || e.Provider != _ActiveApplication.Provider)
                    {
                        return;
                    }
                }

                _Logger.Info($"{e.Provider} {Enum.GetName(typeof(ButtonID), e.ButtonId)} button state changed to {e.On}");
                CommandRouter.NotifyAll(
                    VoipAppsEvent.OnButtonPressed,
                    "Button Press",
                    new NotificationArgumentList().Add("ButtonState", e)
                );
            }
        }

        /// <summary>
        /// Uses the same filter as Application_ButtonPressed, applied to visibility changes.
        /// </summary>
        private void Application_ButtonVisibilityChanged(object sender, ButtonVisibiltyEventArgs e)
        {
            lock (_MeetingStateLock)
            {
                var application = sender as IVoipApplication;
                if (null == application || application.MeetingState != MeetingState.InMeetingMain)
                {
                    if (null == _ActiveApplication || e.Provider != _ActiveApplication.Provider)
                    {
                        return;
                    }
                }

                _Logger.Info($"{e.Provider} {Enum.GetName(typeof(ButtonID), e.ButtonId)} button visibilty changed to {e.Visible}");
                CommandRouter.NotifyAll(
                    VoipAppsEvent.OnButtonVisibilityChanged,
                    "Button Visibility",
                    new NotificationArgumentList().Add("ButtonVisibilty", e));
            }
        }

        /// <summary>
        /// Recomputes the aggregate from every application's own MeetingState, not from the event.
        /// Clients are notified only when the aggregate differs from its value on entry.
        /// </summary>
        private void Application_MeetingStateChanged(object sender, MeetingStateEventArgs e)
        {
            lock (_MeetingStateLock)
            {
                MeetingState oldState = _MeetingState;

                try
                {
                    // All returns true on an empty list, so with no discovered applications the
                    // aggregate becomes NoVoipApps. The early return still runs the finally block,
                    // which sends the notification.
                    if (_VoipApplications.All((v) => { return MeetingState.NoVoipApps == v.MeetingState; }))
                    {
                        _MeetingState = MeetingState.NoVoipApps;
                        ClearActiveApplication();
                        return;
                    }

                    // Guarding on the current state keeps the toast from popping again on every
                    // event while already in multi-meeting. While any app reports InMutilMeeting
                    // the aggregate stays InMutilMeeting.
                    if (_VoipApplications.Any((v) => { return MeetingState.InMutilMeeting == v.MeetingState; }))
                    {
                        if (MeetingState.InMutilMeeting != _MeetingState)
                        {
                            _MeetingState = MeetingState.InMutilMeeting;
                            ClearActiveApplication();
                            PopMultipleVoipSessionToast();
                        }
                        return;
                    }

                    // InMutilMeeting apps are not counted here. No app reports InMutilMeeting at
                    // this point, so the count of apps in a call decides the aggregate.
                    List<IVoipApplication> activeVoipApps = _VoipApplications.Where((v) =>
                    {
                        return v.MeetingState == MeetingState.InMeetingAlone || v.MeetingState == MeetingState.InMeetingMain;
                    }).ToList();

                    int nAmount = activeVoipApps.Count;

                    // For example, one application in InMeetingAlone and another in InMeetingMain
                    // give nAmount 2, so the aggregate becomes InMutilMeeting and there is no
                    // active application.
                    if (1 < nAmount)
                    {
                        if (MeetingState.InMutilMeeting != _MeetingState)
                        {
                            _MeetingState = MeetingState.InMutilMeeting;
                            ClearActiveApplication();
                            PopMultipleVoipSessionToast();
                        }
                    }
                    else if (0 == nAmount)
                    {
                        _MeetingState = MeetingState.NotInMeeting;
                        ClearActiveApplication();
                    }
                    else if (1 == nAmount)
                    {
                        // The aggregate copies the single application's own state, InMeetingAlone
                        // or InMeetingMain. For example, app A in InMeetingAlone with app B in
                        // NotInMeeting makes A active and the aggregate InMeetingAlone.
                        _MeetingState = activeVoipApps[0].MeetingState;
                        IVoipApplication oldActiveApplication = _ActiveApplication;
                        _ActiveApplication = activeVoipApps[0];
                        _ActiveApplication.IsActive = true;
                        // Syncs only when the active provider changes, so repeated events from the
                        // same application do not trigger a refresh each time.
                        if (oldActiveApplication?.Provider != _ActiveApplication.Provider)
                        {
                            _ActiveApplication.SyncUpState();
                        }
                    }
                }
                finally
                {
                    // Runs on every path, including the early returns above, so each change of
                    // aggregate is reported exactly once.
                    if (_MeetingState != oldState)
                    {
                        // Reports the active application's provider when there is one. Otherwise,
                        // as in multi-meeting or no meeting, it reports the provider that raised
                        // the event.
                        var provider = null != _ActiveApplication ? _ActiveApplication.Provider : e.Provider;

                        _Logger.Info($"{nameof(Application_MeetingStateChanged)}, Provider: { provider}, MeetingState: {_MeetingState}");

                        CommandRouter.NotifyAll(
                            VoipAppsEvent.OnMeetingStateChanged,
                            "Meeting State Change",
                            new NotificationArgumentList().Add("MeetingState", new MeetingStateEventArgs(provider, _MeetingState))
                            );
                    }
                }
            }
        }

        /// <summary>
        /// Unread-chat changes are forwarded only from the active application. Events from other
        /// applications, or any event while there is no active application, are dropped.
        /// </summary>
        private void Application_ChatMsgChanged(object sender, ChatMessageEventArgs e)
        {
            lock (_MeetingStateLock)
            {
                if (null == _ActiveApplication || e.Provider != _ActiveApplication.Provider)
                {
                    return;
                }

                _Logger.Info($"{_ActiveApplication.Provider} {(e.NewChatMessage ? "There are unread chat messages" : "There are no unread chat messages")}");
                CommandRouter.NotifyAll(
                    VoipAppsEvent.OnChatMessageStateChanged,
                    "Chat Messages Status",
                    new NotificationArgumentList().Add("ChatMsgState", e)
                );
            }
        }

        /// <summary>
        /// Runs without _MeetingStateLock. It reports the change as a change of the
        /// IVoipApps.GetVoipAppState setting, from the previous state to the new one.
        /// </summary>
        private void AppInstance_VoipAppStateChanged(object sender, VoipAppStateEventArgs e)
        {
            _Logger.Info($"{nameof(AppInstance_VoipAppStateChanged)} {e.Provider} Application VoipAppState changed to {e.State}");
            // The returned task is not awaited, so the handler returns before the message is sent.
            NotifyClientSettings(nameof(GetVoipAppState), e.PreviousState, e.State);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Resets IsActive on the outgoing application before dropping the reference, so no
        /// application is left marked active once the plugin has forgotten it.
        /// </summary>
        private void ClearActiveApplication()
        {
            if (null != _ActiveApplication)
            {
                _ActiveApplication.IsActive = false;
                _ActiveApplication = null;
            }
        }

        private Task NotifyClientSettings(string name, object from, object to)
        {
            // Sends on a thread-pool task. If no IClientAnnunciator is available, nothing is sent.
            return Task.Run(() =>
            {
                CommandRouter.Get<IClientAnnunciator>()?.SendMessage(
                    new SettingsChangedMessage(
                        ContractManager.GetImplementedContract(this),
                        new List<ChangedSettings>()
                        {
                            new ChangedSettings(
                                new SettingsName($"{nameof(IVoipApps)}.{name}"),
                                from,
                                to)
                            }
                        )
                    );
            });
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void PreparePersistentSettingsFile()
        {
            try
            {
                // Failures are logged and swallowed, so OnStart continues even when the settings
                // file cannot be configured.
                string fileName = ApplicationData.GetLocalPathName("VoipApps.cfg");
                ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(new XmlFileStorage(fileName)), true);
                _Logger.Info("VoipApps Persistent settings file configured.");
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(PreparePersistentSettingsFile)}: Exception: ", e);
            }
        }

        /// <summary>
        /// Shows the multiple-calls toast while the persistent counter is below 3. The counter
        /// rises once for each successful toast, and once more whenever the shared flag was set.
        /// </summary>
        private void PopMultipleVoipSessionToast()
        {
            try
            {
                // Reads the shared flag and then resets it to false. A true flag is therefore
                // counted only once until it is set again.
                bool isAlreadyInformed = Convert.ToBoolean(CommandRouter?.Get<ISettings>()?.GetValue(new SettingsName("ICollaborationTouchpad.MultipleZoomCallOSDPopped")));
                CommandRouter?.Get<ISettings>()?.SetValue(new SettingsName("ICollaborationTouchpad.MultipleZoomCallOSDPopped"), false);
                if (isAlreadyInformed)
                {
                    PersistentSettings.MultipleVoipCallOSDPoppedCount += 1;
                }

                // For example, after two successful toasts the counter is 2. A third event with
                // the flag set raises it to 3, so no further toast is shown.
                if ((uint)PersistentSettings.MultipleVoipCallOSDPoppedCount < 3)
                {
                    GenericActionCenterTemplate notification = new GenericActionCenterTemplate("CollaborationTouchPadMultipleVoipCallsNotSupportWacNotification", "ICollaboration", "Toast_CTP_Multiple_Voip_Calls_Not_Support_Title", string.Empty);
                    ToastAddRemoveResult sentResult = (CommandRouter?.Get<IToast>()).Add(notification.ToToast());
                    if (ToastAddRemoveResult.Success != sentResult)
                    {
                        _Logger.Error($"sent multiple Voip calls notification failed with code {sentResult}");
                    }
                    else
                    {
                        PersistentSettings.MultipleVoipCallOSDPoppedCount += 1;
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(PopMultipleVoipSessionToast)}: Exception: ", e);
            }
        }
        #endregion

        /// <summary>
        /// Builds a snapshot of each application's state keyed by provider. The providers must be
        /// distinct, because Add throws on a repeated key.
        /// </summary>
        public IReadOnlyDictionary<VoipAppProvider, VoipAppState> GetVoipAppState()
        {
            Dictionary<VoipAppProvider, VoipAppState> ret = new Dictionary<VoipAppProvider, VoipAppState>();
            _VoipApplications.ForEach((app) => { ret.Add(app.Provider, app.State); });

            // When the application for VoipAppProvider.Teams reports FailedToInitialize, it is
            // asked to SyncUpState. The returned snapshot still holds the state read before that
            // call.
            if (ret.TryGetValue(VoipAppProvider.Teams, out var teamsState)
                && teamsState == VoipAppState.FailedToInitialize)
            {
                _VoipApplications.Find((app) => app.Provider == VoipAppProvider.Teams)?.SyncUpState();
            }


            return ret;
        }

        /// <summary>
        /// Returns false when there is no active application.
        /// </summary>
        public bool SyncUpVoipAppState() => _ActiveApplication?.SyncUpState() ?? false;
    }
}
