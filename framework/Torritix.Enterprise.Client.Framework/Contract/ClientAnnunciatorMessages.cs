using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator
{
    /// <summary>
    /// One setting that changed, from and to.
    /// </summary>
    public class ChangedSettings
    {
        public ChangedSettings(SettingsName name, object valueFrom, object valueTo)
        {
            Name = name;
            ValueFrom = valueFrom;
            ValueTo = valueTo;
        }

        public SettingsName Name { get; set; }

        public object ValueFrom { get; set; }

        public object ValueTo { get; set; }
    }

    /// <summary>
    /// Tells the clients that settings of a contract changed.
    /// </summary>
    public class SettingsChangedMessage : Message
    {
        public SettingsChangedMessage(Type contract, List<ChangedSettings> changedSettings)
        {
            Contract = contract?.Name;
            ChangedSettings = changedSettings;
        }

        public string Contract { get; set; }

        public List<ChangedSettings> ChangedSettings { get; set; }
    }
}
