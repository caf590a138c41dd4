namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.Power
{
    /// <summary>
    /// The location access setting as the settings table reads and writes it: "Enabled" or "Disabled".
    /// </summary>
    public class LocationAgent
    {
        private readonly Location _Location = new Location();

        public string GetState() => _Location.GetCurrentState(out bool enabled) ? (enabled ? "Enabled" : "Disabled") : null;

        public bool SetState(bool enabled) => enabled ? _Location.Enable() : _Location.Disable();
    }
}
