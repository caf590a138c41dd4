/*
 * Messenger payload handled by IntelligentBatteryExtenderViewModel: true restores the saved
 * extender state, false saves it and switches the extender off.
 */
namespace Torritix.UUE.PowerPlugin.UI.Events
{
    public class PowerToggleUpdated
    {
        public bool IsPowerToggleUpdated { get; }

        public PowerToggleUpdated(bool isPowerToggleUpdated)
        {
            IsPowerToggleUpdated = isPowerToggleUpdated;
        }
    }
}
