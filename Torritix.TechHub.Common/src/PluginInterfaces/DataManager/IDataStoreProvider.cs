namespace Torritix.TechHub.Common.PluginInterfaces.DataManager;

/// <summary>Defines an interface that gives the developer access to an existing datastore.</summary>
public interface IDataStoreProvider
{
    /// <summary>Gets the datastore object that is provided by the instance.</summary>
    public IDataStore DataStore { get; }

    /// <summary>Gets a value indicating whether the datastore was newly created rather than opened from an existing backing store.</summary>
    /// <value>True if SqliteDataStore is newly opened. False if it is from an existing  backing store. </value>
    public bool IsNewDataStore { get; }
}
