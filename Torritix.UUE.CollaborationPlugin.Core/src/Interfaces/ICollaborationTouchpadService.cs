/*
 * Defines the members for reading and changing collaboration touchpad options (on/off, icons, chat
 * effect, double tap, mute notification, brightness) and for asking the device whether a touchpad
 * is present, what state it is in, whether it is available and whether it supports bi-directional
 * swipe.
 */
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;

namespace Torritix.UUE.CollaborationPlugin.Core.Interfaces
{
    public interface ICollaborationTouchpadService
    {
        bool Enabled { get; set; }
        bool VideoIconEnabled { get; set; }
        bool ScreenShareIconEnabled { get; set; }
        bool ChatIconEnabled { get; set; }
        bool MicrophoneIconEnabled { get; set; }
        bool ChatEffectEnabled { get; set; }
        bool DoubleTapEnabled { get; set; }
        bool HWMuteNotificationEnabled { get; set; }
        bool HWMuteNotificationAvailable { get; }
        int BrightnessLevel { get; set; }
        bool AutoBrightness { get; set; }
        bool IsCTPPresent { get; }
        State State { get; }
        bool IsAvailable { get; }
        void SetCtpGuiPageLaunched();
        bool IsSupportBiDirectionSwipe { get; }
    }
}
