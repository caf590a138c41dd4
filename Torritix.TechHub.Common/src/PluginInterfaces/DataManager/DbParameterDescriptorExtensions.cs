using System.Data;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.TechHub.Common.PluginInterfaces.DataManager;

/// <summary>
/// Turns record descriptors into the data store's parameters.
/// </summary>
public static class DbParameterDescriptorExtensions
{
    public static IDbDataParameter ToDbDataParameter(this DbParameterDescriptor descriptor, IDataStoreProvider provider, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        return provider.DataStore.CreateParameter(descriptor.Name, descriptor.Value, descriptor.DbType);
    }
}
