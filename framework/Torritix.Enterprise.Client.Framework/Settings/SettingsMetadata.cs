using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// The metadata a plugin declares for one of its settings.
    /// </summary>
    public class SettingsMetadata : SettingsBaseItemMetadata
    {
        public SettingsMetadata()
        {
        }

        public SettingsMetadata(string description, string[] options, bool invariant = false, bool refresh = false, bool readOnly = false, bool isHidden = false)
            : base(description, options, invariant, refresh, readOnly, isHidden)
        {
        }

        public SettingsMetadata(string friendlyName)
            : base(friendlyName)
        {
        }
    }
}
