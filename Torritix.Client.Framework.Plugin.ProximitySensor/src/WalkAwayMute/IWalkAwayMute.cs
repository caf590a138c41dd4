/*
 * Contract for walk-away mute: VoIP setup and teardown, control of the presence-changed event, and
 * async muting and user-back notification.
 */
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.WalkAwayMute
{
    public interface IWalkAwayMute
    {
        void AdjustPresenceChangedEvent();
        void EnablePresenceChangedEvent(bool isEnabled);
        Task MuteVoipAppAsync();
        Task NotifyUserBackAsync();
        bool InitializeVoip();
        void UninitVoip();
    }
}
