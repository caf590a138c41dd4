using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Contract.Monitor
{
    /// <summary>
    /// A setting's children (a module's settings under its root node), updated by name.
    /// </summary>
    public partial class SettingData
    {
        public List<SettingData> SubSettings { get; set; } = new List<SettingData>();

        /// <summary>
        /// Sets the named child's value and source, adding the child when it is not there yet.
        /// </summary>
        public virtual SettingData UpdateSubSetting(string subSettingName, object value, SettingSource source = SettingSource.User)
        {
            var subSetting = SubSettings.Find(s => string.Equals(s.Name, subSettingName, StringComparison.OrdinalIgnoreCase));
            if (subSetting == null)
            {
                subSetting = new SettingData { Name = subSettingName };
                SubSettings.Add(subSetting);
            }

            subSetting.Value = value;
            subSetting.Source = source;
            return subSetting;
        }

        /// <summary>
        /// Sets the child named after the settings item's last name part from its invariant value and metadata.
        /// </summary>
        public virtual SettingData CreateOrUpdateSubSetting(SettingsItem settingItem, SettingSource source = SettingSource.User)
        {
            if (settingItem?.Name == null)
            {
                return null;
            }

            var subSetting = UpdateSubSetting(settingItem.Name.LastPart, settingItem.Value?.Invariant, source);
            subSetting.Locked = settingItem.Metadata?.IsLocked ?? false;
            subSetting.Visible = !(settingItem.Metadata?.IsHidden ?? false);
            return subSetting;
        }
    }
}
