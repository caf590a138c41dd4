/*
 * Adapts a native Zoom agent to the VoIP application contract. It turns the agent's initialize
 * result into a VoipAppState, keeps a per-button cache of on and visible flags, and raises
 * contract events when the agent calls back. Initialize registers four callbacks with the wrapper
 * before starting the agent, and a successful UnInitialize resets the cache and the meeting state.
 * Two outside triggers rerun UnInitialize then Initialize on the thread pool: the install-state
 * watcher started in the constructor, and a qualifying logon event for a different session.
 * Dispose uninitializes, stops the watcher and drops the logon subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using LorveVan;
using RalveZa.Plugin.VoipAppsPlugin.ZoomAgent.Zoom;

namespace RalveZa.Plugin.VoipAppsPlugin.Zoom
{
    internal class ZoomApplication : IVoipApplication, IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ZoomApplication));
        private InstallStateWatcher _ZoomInstallerWatcher;
        private IZoomAgentWrapper _ZoomAgentWrapperInstance;
        /// <summary>
        /// Creates the wrapper on first access and reuses that instance afterwards; every agent
        /// call in this class goes through this property.
        /// </summary>
        private IZoomAgentWrapper _ZoomAgentWrapper => _ZoomAgentWrapperInstance ?? (_ZoomAgentWrapperInstance = new ZoomAgentWrapper());

        public VoipAppProvider Provider => VoipAppProvider.Zoom;

        public VoipAppState State { get; private set; }

        public bool IsActive { get; set; }
        public event EventHandler<MeetingStateEventArgs> MeetingStateChanged;
        public event EventHandler<ButtonPressEventArgs> ButtonPressed;
        public event EventHandler<ButtonVisibiltyEventArgs> ButtonVisibilityChanged;
        public event EventHandler<ChatMessageEventArgs> ChatMessageChanged;
        public event EventHandler<VoipAppStateEventArgs> VoipAppStateChanged;

        /// <summary>
        /// Starts as Unavailable and is set back to it on every Initialize and every successful
        /// UnInitialize; otherwise only the meeting callback changes it.
        /// </summary>
        public MeetingState MeetingState { get; private set; } = MeetingState.Unavailable;

        /// <summary>
        /// These delegates are passed to native code as function pointers; holding them in readonly
        /// fields keeps them reachable for the object's lifetime, so the garbage collector does not
        /// collect a delegate that native code may still call.
        /// </summary>
        private readonly ZoomAgentWrapper.MeetingStateChangeCallback _MeetingStateChangeCallback;
        private readonly ZoomAgentWrapper.ButtonStateChangCallback _ButtonStateChangCallback;
        private readonly ZoomAgentWrapper.ButtonVisibilityChangeCallback _ButtonVisibilityChangeCallback;
        private readonly ZoomAgentWrapper.ChatMessageChangeCallback _ChatMessageChangeCallback;

        /// <summary>
        /// Holds one ButtonState for every ButtonID value, built once from the enum, so the indexer
        /// lookups in ToggleButton and the callbacks find an entry for any defined button;
        /// UnInitialize resets the entries rather than replacing them.
        /// </summary>
        private readonly Dictionary<ButtonID, ButtonState> _ButtonsStatesMap = Enum.GetValues(typeof(ButtonID)).Cast<ButtonID>().ToDictionary(e => e, e => new ButtonState());

        /// <summary>
        /// Zero until a qualifying logon event for another session arrives; after that it holds the
        /// active console session ID.
        /// </summary>
        private uint _SessionID;

        private readonly object _LogonLock = new object();

        public ZoomApplication()
        {
            // Bound once here so that each Initialize hands native code the same delegate
            // instances.
            _MeetingStateChangeCallback = MeetingStateCallbackHandler;
            _ButtonStateChangCallback = ButtonStateCallbackHandler;
            _ButtonVisibilityChangeCallback = ButtonVisibilityCallbackHandler;
            _ChatMessageChangeCallback = ChatMessageChangeCallbackHandler;

            // Identifies the Zoom install for the watcher by a current-user product key name and a
            // product upgrade code.
            var productMap = new Dictionary<InstallStateWatcher.WatcherKeyType, string>
            {
                {InstallStateWatcher.WatcherKeyType.CurrentUserProductKey, "ZoomUMX"},
                {InstallStateWatcher.WatcherKeyType.ProductUpgradeCode, "497B918CC54A72F48906C06894A225CC"},
            };

            // Any install-state change the watcher reports runs a full UnInitialize and Initialize
            // cycle through ZoomInstallerCallbackHandler.
            _ZoomInstallerWatcher = new InstallStateWatcher(productMap, ZoomInstallerCallbackHandler);
            _ZoomInstallerWatcher.Start();
        }

        public bool Initialize()
        {
            try
            {
                // Removing before adding keeps a single subscription however many times Initialize
                // runs, and the installer and logon handlers do call it again.
                LogonUser.EventOccurred -= LogonUser_EventOccurred;
                LogonUser.EventOccurred += LogonUser_EventOccurred;

                MeetingState = MeetingState.Unavailable;

                // Every Initialize sets the data path and all four callbacks again before starting
                // the agent, so a restart after UnInitialize gets the same configuration.
                _ZoomAgentWrapper.SetApplicationDataPath(ApplicationData.LocalFolder);

                _ZoomAgentWrapper.SetMeetingStateChangeCallback(_MeetingStateChangeCallback);
                _ZoomAgentWrapper.SetButtonStateChangeCallback(_ButtonStateChangCallback);
                _ZoomAgentWrapper.SetButtonVisibilityChangeCallback(_ButtonVisibilityChangeCallback);
                _ZoomAgentWrapper.SetChatMessageChangeCallback(_ChatMessageChangeCallback);

                var result = _ZoomAgentWrapper.Initialize();

                VoipAppState state = default(VoipAppState);
                // Token and impersonation failures and UnKnown, which the wrapper also returns
                // when the native call throws, all become Unavailable.
                switch (result)
                {
                    case InitializeState.Succeeded:
                        state = VoipAppState.InstalledAndInUse;
                        break;
                    case InitializeState.NoVoipClient:
                        state = VoipAppState.NotInstalled;
                        break;
                    case InitializeState.VoipClientNeedsUpgrade:
                        state = VoipAppState.InstalledMustUpgrade;
                        break;
                    case InitializeState.UnKnown:
                    case InitializeState.NoUserToken:
                    case InitializeState.NoDuplicatedToken:
                    case InitializeState.ImpersonateFailed:
                        state = VoipAppState.Unavailable;
                        break;
                }

                // Raises VoipAppStateChanged only when the mapped state differs from the current
                // one.
                VoipAppStateUpdate(state);

                _Logger.Info($"{nameof(ZoomApplication)} _ZoomAgentWrapper.Initialize result {result}, _SessionID {_SessionID}");
                // Only Succeeded counts as success; NotInstalled or InstalledMustUpgrade still
                // update State but return false, and an exception is logged and also yields false.
                return result == InitializeState.Succeeded;
            }
            catch (Exception e)
            {
                _Logger.Error("Initialize failed.", e);
            }

            return false;
        }

        public bool UnInitialize()
        {
            try
            {
                var result = _ZoomAgentWrapper.UnInitialize();
                // When the agent reports failure, the meeting state, button cache and app state
                // keep their current values.
                if (result)
                {
                    MeetingState = MeetingState.Unavailable;
                    _ButtonsStatesMap.ToList().ForEach(x => x.Value.Reset());

                    VoipAppStateUpdate(VoipAppState.InstalledButNotInUse);
                }

                _Logger.Info($"{nameof(ZoomApplication)} _ZoomAgentWrapper.UnInitialize result {result}");
                // Returns true whenever no exception escapes, whatever the agent reported; only an
                // exception gives false.
                return true;
            }
            catch (Exception e)
            {
                _Logger.Error("UnInitialize failed.", e);
            }

            return false;
        }

        public bool SetButtonOn(ButtonID buttonId, bool buttonOn)
        {
            // Returns false without calling the agent for a button missing from the cache or one
            // already in the requested state: with cached On true, SetButtonOn(id, true) returns
            // false and SetButtonOn(id, false) asks the agent.
            if (!_ButtonsStatesMap.TryGetValue(buttonId, out var buttonState))
                return false;
            if (buttonState.On == buttonOn)
                return false;
            return _ZoomAgentWrapper.SetButtonOn(buttonId, buttonOn);
        }

        public bool ToggleButton(ButtonID buttonId, ref bool returnedState)
        {
            // The cache is not changed here; the button-state callback writes it.
            var toggled = _ZoomAgentWrapper.ToggleButton(buttonId);
            if (toggled)
            {
                // Reports the expected new state as the opposite of the cached one: cached On
                // false and a successful toggle give returnedState true. On failure returnedState
                // keeps the caller's value.
                returnedState = !_ButtonsStatesMap[buttonId].On;
                _Logger.Info($"Zoom toggled {Enum.GetName(typeof(ButtonID), buttonId)} button, returnedState:{returnedState}");
            }
            return toggled;
        }

        public ReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState()
        {
            return System_Collections_Generic_IDictionary.AsReadOnly(_ButtonsStatesMap);
        }

        public bool SyncUpState()
        {
            return _ZoomAgentWrapper.SyncUpState();
        }

        public void Dispose()
        {
            _Logger.Info($"{nameof(ZoomApplication)} Dispose");
            UnInitialize();
            // Stops and releases the install watcher after the agent is uninitialized, then
            // removes the logon subscription that Initialize added.
            _ZoomInstallerWatcher.Stop();
            _ZoomInstallerWatcher = null;
            LogonUser.EventOccurred -= LogonUser_EventOccurred;
        }

        #region CallBacks

        /// <summary>
        /// Adapts the watcher's void callback to the Task-returning method and discards the task;
        /// the Internal method returns it so its completion can be awaited.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void ZoomInstallerCallbackHandler(InstallStateWatcher.InstallState installState)
        {
            ZoomInstallerCallbackHandlerInternal(installState);
        }

        private Task ZoomInstallerCallbackHandlerInternal(InstallStateWatcher.InstallState installState)
        {
            _Logger.Info($"{nameof(ZoomApplication)} ZoomInstallerCallbackHandler installState:{installState}");
            // Runs off the watcher's thread, restarting the agent so State is recomputed from a
            // fresh Initialize result.
            return Task.Run(() =>
            {
                UnInitialize();
                Initialize();
            });
        }

        private void MeetingStateCallbackHandler(MeetingState state)
        {
            _Logger.Info($"{nameof(ZoomApplication)} MeetingStateCallbackHandler MeetingState:{state}");
            MeetingState = state;
            MeetingStateChanged?.Invoke(this, new MeetingStateEventArgs(Provider, state));
        }

        private void ButtonStateCallbackHandler(ButtonID buttonID, bool on)
        {
            _Logger.Info($"{nameof(ZoomApplication)} ButtonStateCallbackHandler buttonID:{Enum.GetName(typeof(ButtonID), buttonID)}, On:{on}");
            // The cache is written before ButtonPressed is raised, so handlers that call
            // GetButtonsState see the new value.
            _ButtonsStatesMap[buttonID].On = on;
            ButtonPressed?.Invoke(this, new ButtonPressEventArgs(Provider, buttonID, on));
        }

        private void ButtonVisibilityCallbackHandler(ButtonID buttonID, bool visible)
        {
            _Logger.Info($"{nameof(ZoomApplication)} ButtonVisibilityCallbackHandler buttonID:{Enum.GetName(typeof(ButtonID), buttonID)}, visible:{visible}");
            _ButtonsStatesMap[buttonID].Visible = visible;
            ButtonVisibilityChanged?.Invoke(this, new ButtonVisibiltyEventArgs(Provider, buttonID, visible));
        }

        private void ChatMessageChangeCallbackHandler(bool available)
        {
            _Logger.Info($"{nameof(ZoomApplication)} ChatMessageChangeCallbackHandler available:{available}");
            ChatMessageChanged?.Invoke(this, new ChatMessageEventArgs(Provider, available));
        }

        #endregion

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void LogonUser_EventOccurred(object sender, LogonEventArgs e)
        {
            LogonUser_EventOccurredInternal(sender, e);
        }

        private Task LogonUser_EventOccurredInternal(object sender, LogonEventArgs e)
        {
            _Logger.Info($"{nameof(LogonUser_EventOccurred)} sessionID:{e.SessionId}, type:{e.Type}");
            return Task.Run(() =>
            {
                // Serializes logon tasks queued on the thread pool, so two events cannot
                // interleave their check of _SessionID with a restart.
                lock (_LogonLock)
                {
                    // Events for the session already recorded are ignored; since _SessionID starts
                    // at zero, the first UserRegistered or LocalLogin event for any nonzero
                    // session restarts the agent.
                    if (e.SessionId != _SessionID)
                    {
                        if (e.Type == LogonEventType.UserRegistered ||
                            e.Type == LogonEventType.LocalLogin)
                        {
                            _Logger.Info("LogonUser_EventOccurred Re-Initialize Zoom SDK cause user changed.");

                            // Stores the active console session from the Windows API rather than
                            // the event's session ID, so later comparisons are made against that
                            // value.
                            _SessionID = Kernel.WTSGetActiveConsoleSessionId();
                            UnInitialize();
                            Initialize();
                        }
                    }
                }
            });
        }

        private void VoipAppStateUpdate(VoipAppState state)
        {
            // Skipping unchanged states means listeners see only transitions, with the old state
            // passed alongside the new one.
            if (State == state)
                return;
            _Logger.Info($"VoipAppStateUpdate {Enum.GetName(typeof(VoipAppState), state)}");

            var oldState = State;
            State = state;
            VoipAppStateChanged?.Invoke(this, new VoipAppStateEventArgs(Provider, State, oldState));
        }
    }
}
