using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator
{
    /// <summary>
    /// One setting that changed: its name, the value before and after.
    /// </summary>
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

    /// <summary>
    /// Announces settings of a contract (the source) that changed.
    /// </summary>
    public class SettingsChangedMessage : Message
    {
        public SettingsChangedMessage(Type source, List<ChangedSettings> changedSettingsList)
        {
            Source = source;
            ChangedSettingsList = changedSettingsList;
        }

        public Type Source { get; }

        public List<ChangedSettings> ChangedSettingsList { get; }
    }

    /// <summary>
    /// Asks the clients to read the data of a contract (the source) again.
    /// </summary>
    public class RefreshMessage : Message
    {
        public RefreshMessage(Type source)
        {
            Source = source;
        }

        public Type Source { get; }
    }

    /// <summary>
    /// The client-side plugin that receives the annunciator's messages and raises them as events.
    /// </summary>
    public interface IClientAnnunciatorDispatcher
    {
        event EventHandler<SettingsChangedMessage> SettingsChangedReceived;

        event EventHandler<RefreshMessage> RefreshReceived;
    }
}
