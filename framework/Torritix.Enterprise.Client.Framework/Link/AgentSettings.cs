using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Link
{
    /// <summary>
    /// The ISettings contract of an agent: every started plugin's settings, named "IContract.Setting".
    /// </summary>
    internal sealed class AgentSettings : ISettings
    {
        private readonly ServiceCommandRouter _Router;

        public AgentSettings(ServiceCommandRouter router)
        {
            _Router = router;
        }

        /// <summary>
        /// The settings holding <paramref name="name"/>; their plugin is activated first, so its handlers hear the call.
        /// </summary>
        private Settings.PluginSettings Find(SettingsName name)
        {
            IPluginHost owner = _Router.StartedPlugins
                .FirstOrDefault(plugin => plugin.Settings != null && string.Equals(plugin.Settings.ContractName, name.FirstPart, StringComparison.OrdinalIgnoreCase) && plugin.Settings.Contains(name));
            owner?.Activate();
            return owner?.Settings;
        }

        public Result SetValue(SettingsName name, object value) => Find(name)?.SetValue(name, value) ?? new FailResult(FailCode.SettingNotFound, new DisplayableValue<string>(name.Invariant));

        public Result SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata) => Find(name)?.SetMetadata(name, metadata) ?? new FailResult(FailCode.SettingNotFound, new DisplayableValue<string>(name.Invariant));

        public object GetValue(SettingsName name) => Find(name)?.GetValue(name);

        public SettingsItem GetItem(SettingsName name) => Find(name)?.GetItem(name);

        public IReadOnlyList<SettingsItem> GetItemList() => GetItemList("*");

        /// <summary>
        /// <paramref name="pattern"/> is a wildcard over the full names ("IPrivacy.*").
        /// </summary>
        public IReadOnlyList<SettingsItem> GetItemList(string pattern)
        {
            var regex = new Regex("^" + Regex.Escape(pattern ?? "*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return _Router.StartedPlugins.Where(plugin => plugin.Settings != null)
                .SelectMany(plugin => plugin.Settings.GetItemList())
                .Where(item => regex.IsMatch(item.Name.Invariant))
                .ToList();
        }

        public IReadOnlyList<SettingsItem> GetItemList(string pattern, ExpressionNode metadataFilter)
        {
            var filter = metadataFilter?.ToExpression<Func<SettingsBaseItemMetadata, bool>>().Compile();
            return GetItemList(pattern).Where(item => filter == null || filter(item.Metadata)).ToList();
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
        }

        public PluginStateInfo GetPluginState() => PluginStateInfo.Active;
    }
}
