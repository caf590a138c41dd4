using System.Collections.Generic;
using System.Linq;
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

        public SettingsMetadata(string friendlyName, string[] possibleValues = null, bool invariant = false, bool refresh = false, bool readOnly = false, bool isHidden = false)
            : base(friendlyName, possibleValues, invariant, refresh, readOnly, isHidden)
        {
        }

        public SettingsMetadata(string friendlyName)
            : base(friendlyName)
        {
        }

        public SettingsMetadata(string friendlyName, string[] possibleValues, bool isReadOnly, bool requiresAdmin, bool requiresReboot)
            : base(friendlyName, possibleValues, readOnly: isReadOnly)
        {
            RequiresAdmin = requiresAdmin;
            RequiresReboot = requiresReboot;
        }

        /// <summary>
        /// Metadata named as the telemetry plugin declares it (description, supported values, read-only, internal, locked).
        /// </summary>
        public SettingsMetadata(string description, IEnumerable<string> supportedValues, bool isReadOnly = false, bool isInternal = false, bool isLocked = false)
            : base(description, supportedValues?.ToArray(), isInternal, readOnly: isReadOnly, isLocked: isLocked)
        {
        }

        public bool RequiresAdmin { get; set; }

        public bool RequiresReboot { get; set; }
    }
}
