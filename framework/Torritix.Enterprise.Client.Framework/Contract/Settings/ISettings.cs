using System.Collections.Generic;
using Serialize.Linq.Nodes;

namespace Torritix.Enterprise.Client.Framework.Contract.Settings
{
    /// <summary>
    /// Reads and writes settings by name; <typeparamref name="TFilter"/> filters the listed items by their metadata.
    /// </summary>
    public interface ISettingsDescriptor<TItem, TFilter>
    {
        Result SetValue(SettingsName name, object value);

        Result SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata);

        object GetValue(SettingsName name);

        TItem GetItem(SettingsName name);

        IReadOnlyList<TItem> GetItemList();

        IReadOnlyList<TItem> GetItemList(string pattern);

        IReadOnlyList<TItem> GetItemList(string pattern, TFilter metadataFilter);
    }

    /// <summary>
    /// The settings of every plugin of the agent, named "IContract.Setting".
    /// </summary>
    public interface ISettings : ISettingsDescriptor<SettingsItem, ExpressionNode>, IContract
    {
    }
}
