using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Common.Utilities
{
    /// <summary>The datatypes whose collection is currently throttled or blocked.</summary>
    public record DatatypeRestrictions(IEnumerable<DatatypeId> ThrottledDatatypes, IEnumerable<DatatypeId> BlockedDatatypes);

    /// <summary>A system global property changed: its new value, serialized, and its type.</summary>
    public class PropertyUpdateEventArgs : EventArgs
    {
        public PropertyUpdateEventArgs(GlobalProperty property, string serializedValue, Type valueType)
        {
            Property = property;
            SerializedValue = serializedValue;
            ValueType = valueType;
        }

        public GlobalProperty Property { get; }

        public string SerializedValue { get; }

        public Type ValueType { get; }
    }
}

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation
{
    /// <summary>A message the user-session process publishes.</summary>
    public class UserProcessMessage : EventArgs
    {
        public UserProcessMessage(string name, string message)
        {
            Name = name;
            Message = message;
        }

        public string Name { get; }

        public string Message { get; }
    }
}

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    /// <summary>The system's power source and battery state.</summary>
    public interface IPowerStatusHelper
    {
        int GetBatteryLifeTimeInSecond();

        Datatypes.PowerStatus GetCurrentPowerStatus();
    }
}

namespace Torritix.TechHub.Common.PluginInterfaces.DataManager
{
    /// <summary>A connection whose commands run in one transaction.</summary>
    public interface ITransactionalConnection : IAsyncDisposable
    {
        System.Data.IDbCommand CreateCommand(string commandText);

        Task CommitAsync();

        Task RollbackAsync();
    }

    /// <summary>Opens transactional connections to a table's database.</summary>
    public interface ITransactionalConnectionFactory
    {
        Task<ITransactionalConnection> CreateAsync();
    }
}
