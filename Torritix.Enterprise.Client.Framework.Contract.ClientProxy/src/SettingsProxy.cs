/*
 * Implements ISettings by forwarding each call to the command router under the method name, with
 * the settings name and other arguments in parameter order.
 */
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Serialize.Linq.Nodes;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    internal sealed class SettingsProxy : Proxy<ISettings>, ISettings
    {
        public SettingsProxy(ClientInfo clientInfo, ICommandRouter commandRouter) : base(clientInfo, commandRouter) { }

        public Result SetValue(SettingsName name, object value)
        {
            // value goes out as an untyped object; nothing here checks it against the setting's
            // type.
            return Execute<Result>(nameof(SetValue), name, value);
        }

        public Result SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            return Execute<Result>(nameof(SetMetadata), name, metadata);
        }

        public object GetValue(SettingsName name)
        {
            // The cast to object cannot fail, so the router's result, null included, is returned
            // unchanged.
            return Execute<object>(nameof(GetValue), name);
        }

        public SettingsItem GetItem(SettingsName name)
        {
            return Execute<SettingsItem>(nameof(GetItem), name);
        }

        public IReadOnlyList<SettingsItem> GetItemList()
        {
            // All three GetItemList overloads send the same command name and differ only in
            // argument count: zero, one or two.
            return Execute<IReadOnlyList<SettingsItem>>(nameof(GetItemList));
        }

        public IReadOnlyList<SettingsItem> GetItemList(string pattern)
        {
            return Execute<IReadOnlyList<SettingsItem>>(nameof(GetItemList), pattern);
        }

        public IReadOnlyList<SettingsItem> GetItemList(string pattern, ExpressionNode metadataFilter)
        {
            // metadataFilter is a Serialize.Linq ExpressionNode, a serializable form of an
            // expression tree, sent second after pattern.
            return Execute<IReadOnlyList<SettingsItem>>(nameof(GetItemList), pattern, metadataFilter);
        }

        public void OnUserAction(ActionInfo actionInfo)
        {
            Execute(nameof(OnUserAction), actionInfo);
        }

        public PluginStateInfo GetPluginState()
        {
            return Execute<PluginStateInfo>(nameof(GetPluginState));
        }
    }
}
