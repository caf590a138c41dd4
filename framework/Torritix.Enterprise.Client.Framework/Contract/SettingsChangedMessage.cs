using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator
{
    /// <summary>
    /// Tells the clients which settings of a contract changed.
    /// </summary>
    public class SettingsChangedMessage : Message
    {
        public SettingsChangedMessage(Type contract, List<ChangedSettings> changedSettings)
        {
            Contract = contract?.Name;
            ChangedSettings = changedSettings;
        }

        public string Contract { get; }

        public List<ChangedSettings> ChangedSettings { get; }
    }

    public class ChangedSettings
    {
        public ChangedSettings(SettingsName name, object valueFrom, object valueTo)
        {
            Name = name;
            ValueFrom = valueFrom;
            ValueTo = valueTo;
        }

        public SettingsName Name { get; }

        public object ValueFrom { get; }

        public object ValueTo { get; }
    }
}
