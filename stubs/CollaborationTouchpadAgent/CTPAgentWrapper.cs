// Stands in for the collaboration touchpad (CTP) agent DLL and its managed wrapper: the touchpad device, held in
// memory (its buttons, lights, click mode, brightness and activation state), so the plugin runs without the device.
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;

namespace RalveZa.Plugin.CollaborationTouchpadPlugin.CollaborationTouchpadAgent
{
    public enum InitResult { OK, NO_CTP, OPEN_CTP_EXCLUSIVE_FAILED }

    public enum ClickMode { CTP_SINGLE_CLICK, CTP_DOUBLE_CLICK, NoClick = CTP_SINGLE_CLICK, DoubleClickEnabled = CTP_DOUBLE_CLICK }

    public enum CTPState
    {
        ACTIVATED,
        ACTIVATED_TEMPORARY,
        DEACTIVATED_NO_ACTIVE_MEETING,
        DEACTIVATED_SWIPE_OFF_TEMPORARILY,
        DEACTIVATED_TABLETMODE_OFF_TEMPORARILY,
        DEACTIVATED_SYSTEM_SUSPEND,
    }

    public interface ICTPAgentWrapper
    {
        void InitializeLogger(string folder);
        void UnInitializeLogger();
        InitResult Initialize();
        bool UnInitialize();
        bool IsCTPPresent();
        bool IsDetachable();
        bool IsSupportBiDirectionSwipe();
        bool Activate(CTPState state);
        void UpdateCTPState();
        SettingsChangeResult EnableFeature(bool enable);
        SettingsChangeResult EnableSingleButton(ButtonID button, bool enable);
        bool IsSingleButtonEnabled(ButtonID button);
        SettingsChangeResult SetClickMode(ClickMode mode, ushort doubleTapInterval);
        ClickMode GetClickMode();
        SettingsChangeResult EnableChatBreathing(bool enable);
        bool IsChatBreathingEnabled();
        bool SetButtonLight(ButtonID button, bool on);
        bool SetButtonBreathing(ButtonID button, bool on);
        bool SetButtonVisible(ButtonID button, bool visible);
        bool SetCTPBrightness(LedBrightnessLevel level);
        LedBrightnessLevel GetCTPBrightness();
        void SetCTPButtonPressCallback(CTPAgentWrapper.CTPButtonPressCallback callback);
        void SetCTPStatusChangeCallback(CTPAgentWrapper.CTPStatusChangeCallback callback);
    }

    public class CTPAgentWrapper : ICTPAgentWrapper
    {
        public delegate void CTPButtonPressCallback(ButtonID button, bool on);

        public delegate void CTPStatusChangeCallback(CTPState state);

        private readonly HashSet<ButtonID> _EnabledButtons = new HashSet<ButtonID>();
        private CTPStatusChangeCallback _StatusChange;

        public bool Present { get; set; } = true;
        public bool FeatureEnabled { get; private set; }
        public CTPState State { get; private set; } = CTPState.DEACTIVATED_NO_ACTIVE_MEETING;
        public ClickMode ClickMode { get; private set; }
        public bool ChatBreathing { get; private set; }
        public LedBrightnessLevel Brightness { get; private set; }
        public Dictionary<ButtonID, bool> Lights { get; } = new Dictionary<ButtonID, bool>();
        public Dictionary<ButtonID, bool> Visible { get; } = new Dictionary<ButtonID, bool>();
        public CTPButtonPressCallback ButtonPress { get; private set; }

        public void InitializeLogger(string folder) { }
        public void UnInitializeLogger() { }
        public InitResult Initialize() => Present ? InitResult.OK : InitResult.NO_CTP;
        public bool UnInitialize() => true;
        public bool IsCTPPresent() => Present;
        public bool IsDetachable() => false;
        public bool IsSupportBiDirectionSwipe() => false;

        public bool Activate(CTPState state)
        {
            State = state;
            _StatusChange?.Invoke(state);
            return true;
        }

        public void UpdateCTPState() => _StatusChange?.Invoke(State);
        public SettingsChangeResult EnableFeature(bool enable)
        {
            FeatureEnabled = enable;
            return SettingsChangeResult.Success();
        }

        public SettingsChangeResult EnableSingleButton(ButtonID button, bool enable)
        {
            _ = enable ? _EnabledButtons.Add(button) : _EnabledButtons.Remove(button);
            return SettingsChangeResult.Success();
        }

        public bool IsSingleButtonEnabled(ButtonID button) => _EnabledButtons.Contains(button);

        public SettingsChangeResult SetClickMode(ClickMode mode, ushort doubleTapInterval)
        {
            ClickMode = mode;
            return SettingsChangeResult.Success();
        }

        public ClickMode GetClickMode() => ClickMode;

        public SettingsChangeResult EnableChatBreathing(bool enable)
        {
            ChatBreathing = enable;
            return SettingsChangeResult.Success();
        }

        public bool IsChatBreathingEnabled() => ChatBreathing;
        public bool SetButtonLight(ButtonID button, bool on) => (Lights[button] = on) || true;
        public bool SetButtonBreathing(ButtonID button, bool on) => button != ButtonID.Chat || EnableChatBreathing(on) is SuccessChangeResult;
        public bool SetButtonVisible(ButtonID button, bool visible) => (Visible[button] = visible) || true;

        public bool SetCTPBrightness(LedBrightnessLevel level)
        {
            Brightness = level;
            return true;
        }

        public LedBrightnessLevel GetCTPBrightness() => Brightness;
        public void SetCTPButtonPressCallback(CTPButtonPressCallback callback) => ButtonPress = callback;
        public void SetCTPStatusChangeCallback(CTPStatusChangeCallback callback) => _StatusChange = callback;
    }
}
