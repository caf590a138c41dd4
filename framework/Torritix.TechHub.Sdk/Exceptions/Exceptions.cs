using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Exceptions
{
    /// <summary>
    /// The base of the errors the DTP platform reports.
    /// </summary>
    public class DtpException : Exception
    {
        public DtpException() { }

        public DtpException(string message) : base(message) { }

        public DtpException(string message, Exception innerException) : base(message, innerException) { }

        public DtpException(Exception innerException) : base(innerException.Message, innerException) { }

        protected DtpException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>A plugin that this one needs is not there (yet).</summary>
    public class UnavailablePluginDependencyException : DtpException
    {
        public UnavailablePluginDependencyException(string message) : base(message) { }

        public UnavailablePluginDependencyException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A plugin was called before it finished its initialization.</summary>
    public class PluginNotReadyException : DtpException
    {
        public PluginNotReadyException(string message) : base(message) { }
    }

    /// <summary>A collector was asked for an item it does not know.</summary>
    public class UnsupportedItemIdException : DtpException
    {
        public UnsupportedItemIdException(string message) : base(message) { }

        public UnsupportedItemIdException(ItemId itemId) : base($"Unsupported item id {itemId}") { }
    }

    /// <summary>The application is not one DTP serves.</summary>
    public class UnsupportedAppException : DtpException
    {
        public UnsupportedAppException(string message) : base(message) { }
    }

    /// <summary>A subscription for the same datatype and item already exists.</summary>
    public class DuplicateSubscriptionException : DtpException
    {
        public DuplicateSubscriptionException(string message) : base(message) { }
    }

    /// <summary>There is no subscription to cancel.</summary>
    public class NotSubscribedException : DtpException
    {
        public NotSubscribedException(string message) : base(message) { }
    }
}

namespace Torritix.TechHub.Sdk.Exceptions.Configuration
{
    /// <summary>The client application is registered already.</summary>
    public class ClientAlreadyRegisteredException : DtpException
    {
        public ClientAlreadyRegisteredException(string message) : base(message) { }

        public ClientAlreadyRegisteredException(ClientAppId clientAppId) : base(clientAppId?.ToString()) { }
    }

    /// <summary>The client application is not registered.</summary>
    public class ClientNotRegisteredException : DtpException
    {
        public ClientNotRegisteredException(string message) : base(message) { }

        public ClientNotRegisteredException(ClientAppId clientAppId) : base($"The client {clientAppId} is not registered.") { }
    }
}

namespace Torritix.TechHub.Sdk.Exceptions.DataManager
{
    /// <summary>A data store operation failed.</summary>
    public class DataStoreException : DtpException
    {
        public DataStoreException(string message) : base(message) { }

        public DataStoreException(string message, Exception innerException) : base(message, innerException) { }

        public DataStoreException(Exception innerException) : base(innerException.Message, innerException) { }
    }

    /// <summary>A delete matched no record.</summary>
    public class NoRecordsDeletedException : DataStoreException
    {
        public NoRecordsDeletedException(string message) : base(message) { }
    }
}
