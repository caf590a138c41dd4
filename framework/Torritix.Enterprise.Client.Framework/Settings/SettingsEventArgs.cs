using System;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Raised before a value changes; a handler that throws rejects the change.
    /// </summary>
    public class ValueChangingEventArgs : EventArgs
    {
        public ValueChangingEventArgs(SettingsName name, object valueFrom, object valueTo)
        {
            Name = name;
            ValueFrom = valueFrom;
            ValueTo = valueTo;
        }

        public SettingsName Name { get; }

        public object ValueFrom { get; }

        public object ValueTo { get; }

        /// <summary>
        /// Set by a handler to cancel the change.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class ValueChangedEventArgs : ValueChangingEventArgs
    {
        public ValueChangedEventArgs(SettingsName name, object valueFrom, object valueTo) : base(name, valueFrom, valueTo)
        {
        }
    }

    /// <summary>
    /// Raised before metadata changes; a handler that throws rejects the change.
    /// </summary>
    public class MetadataChangingEventArgs : EventArgs
    {
        public MetadataChangingEventArgs(SettingsName name, SettingsBaseItemMetadata metadataFrom, SettingsBaseItemMetadata metadataTo)
        {
            Name = name;
            MetadataFrom = metadataFrom;
            MetadataTo = metadataTo;
        }

        public SettingsName Name { get; }

        public SettingsBaseItemMetadata MetadataFrom { get; }

        public SettingsBaseItemMetadata MetadataTo { get; }

        public SettingsBaseItemMetadata Metadata => MetadataTo;
    }

    public class MetadataChangedEventArgs : MetadataChangingEventArgs
    {
        public MetadataChangedEventArgs(SettingsName name, SettingsBaseItemMetadata metadataFrom, SettingsBaseItemMetadata metadataTo) : base(name, metadataFrom, metadataTo)
        {
        }
    }
}
