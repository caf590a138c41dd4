using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Fault;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.Settings;
using Torritix.UUE.CoreInterfaces.Settings;
using Newtonsoft.Json;

namespace Torritix.UUE.CoreCommon.Repositories;

/// <summary>
/// Repository is a design pattern that allow us to access our data sources.
/// Provides a layer of abstraction to translate between the data model in your platform and the data model from a data provider.
/// A new instance of the Repository needs to be created everytime we want to get the data.
/// </summary>
public class Repository : IRepository
{
    /// <summary>
    /// Static cache shared by all Repository instances: one lazily created client per contract
    /// type. Lazy ensures concurrent GetOrAdd calls create a client only once.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Lazy<IContract>> TypeToContractMaps =
        new ConcurrentDictionary<Type, Lazy<IContract>>();
    private readonly ILog _log;

    public Repository(ILog log)
    {
        this._log = log;
    }

    /// <summary>
    /// Gets Value for the Specified <see cref="SettingsName"/> using <see cref="ISettings.GetValue(SettingsName)"/> method.
    /// </summary>
    /// <typeparam name="T">Type of value expected for given setting name.</typeparam>
    /// <param name="settingName">Unique identified for the setting which returns the corresponding data.</param>
    /// <returns>Value for the Setting.</returns>
    public T GetSettingsValue<T>(string settingName)
    {
        // Whitespace-only names are rejected as well as null and empty.
        if (string.IsNullOrWhiteSpace(settingName))
        {
            this._log?.Error($"Setting {settingName} is null.");

            throw new ArgumentNullException(nameof(settingName));
        }

        object value = null;

        try
        {
            // Execute has already converted agent faults to DependencyFailureException, which is
            // rethrown as is; any other failure becomes SettingsNotFoundException.
            value = this.Execute(() => this.Settings.GetValue(new SettingsName(settingName)));
        }
        catch (DependencyFailureException ex)
        {
            this._log?.Error(ex, $"Threw an exception due to Dependency Failure.");
            throw;
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"{nameof(this.GetSettingsValue)} raised on exception for the getting {settingName} of type {typeof(T)}.");
            throw new SettingsNotFoundException($"{nameof(this.GetSettingsValue)} raised on exception for the getting {settingName} of type {typeof(T)}.", ex);
        }

        // A null value is reported as not found rather than returned as default(T).
        if (value == null)
        {
            throw new SettingsNotFoundException($"Could not get value for {settingName} of type {typeof(T)}. Value is null.");
        }

        // No conversion is attempted: the boxed value must already be a T, so an int setting read
        // as long throws InvalidCastException.
        if (value is T typedValue)
        {
            return typedValue;
        }

        this._log?.Error($"Unable to cast setting {settingName} with value type '{value.GetType()}' to given type '{typeof(T)}'");
        throw new InvalidCastException($"Unable to cast setting value type '{value.GetType()}' to given type '{typeof(T)}'");
    }

    /// <summary>
    /// Sets Value for the Specified <see cref="SettingsName"/> using <see cref="ISettings.SetValue(SettingsName, object)"/> method.
    /// </summary>
    /// <typeparam name="T">Type of value expected for given setting name.</typeparam>
    /// <param name="settingName">Unique identifier for the setting which returns the corresponding data.</param>
    /// <param name="value">New value to be set for the setting.</param>
    /// <returns>
    /// Description:
    /// <c>True</c> means the value was set succesfully <para/>
    /// <c>False</c> indicates the value was not set because either the value is read-only or the operation was canceled.
    /// </returns>
    /// <exception cref="ArgumentNullException">Exception thrown when a null argument was passed into this function call.</exception>
    public bool SetSettingsValue<T>(string settingName, T value)
    {
        if (string.IsNullOrWhiteSpace(settingName))
        {
            throw new ArgumentNullException($"SetSettingsValue: Setting name is null or empty.");
        }

        // For value types this never fires; only null references and null nullables are rejected.
        if (value == null)
        {
            throw new ArgumentNullException($"Setting value for '{settingName}' to given type '{typeof(T)}' is null.");
        }

        return this.Execute(() =>
        {
            var result = this.Settings.SetValue(new SettingsName(settingName), value);

            // A SuccessResult counts as success unless its inner state is Failed or Cancelled;
            // the state is logged either way.
            if (result is SuccessResult successResult)
            {
                var resultState = successResult.IsSucceeded() ? "Succeeded" :
                 successResult.IsFailed() ? "Failed" : successResult.IsCancelled() ? "Cancelled" : "None";

                this._log?.Info($"Value changed with <{resultState}> state. [{settingName}]: {value}");

                return !successResult.IsFailed() && !successResult.IsCancelled();
            }

            if (result is SuccessChangeResult successChangeResult)
            {
                this._log?.Info($"Value changed with <{successChangeResult?.State}> result state [{settingName}]: {value}");

                return true;
            }

            if (result is FailResult failResult)
            {
                this._log?.Error($"Set Settings [{settingName}] failed with code <{failResult?.FailCode}> and reason <{failResult?.Reason}>.");

                // A FailResult throws; Execute rethrows ServiceResultException unchanged so the
                // code reaches the caller.
                throw new ServiceResultException(failResult.FailCode);
            }

            // Read-only and cancelled results, and any unrecognised result type, return false.
            if (result is ReadOnlyChangeResult)
            {
                this._log?.Warning($"Value failed to change since [{settingName}] value is read-only.");
            }
            else if (result is CancelChangeResult)
            {
                this._log?.Warning($"Cannot set value to [{settingName}]. Operation was canceled.");
            }

            return false;
        });
    }

    /// <summary>
    /// Gets the lock indication as bool for the specified setting using <see cref="ISettings.GetItem(SettingsName)"/> method.
    /// </summary>
    /// <param name="settingName">Unique identified for the setting which returns the corresponding data.</param>
    /// <returns>
    /// True or false to indicate whether setting is locked or not.
    /// </returns>
    public bool? IsSettingsLocked(string settingName)
    {
        // Null when the agent has no item or metadata for the name; errors propagate, unlike
        // IsSettingsReadOnly.
        return this.GetSettingsItemMetaData(settingName)?.IsLocked;
    }

    /// <summary>
    /// Gets the read only indication as bool for the specified setting using <see cref="ISettings.GetItem(SettingsName)"/> method.
    /// </summary>
    /// <param name="settingName">Unique identified for the setting which returns the corresponding data.</param>
    /// <returns>
    /// True or false to indicate whether setting is readonly or not.
    /// </returns>
    public bool? IsSettingsReadOnly(string settingName)
    {
        // Any failure, including an invalid name, is logged and turned into null, so null means
        // unknown as well as no metadata.
        try
        {
            return this.GetSettingsItemMetaData(settingName)?.IsReadOnly;
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"{nameof(this.IsSettingsReadOnly)} raised on exception for the getting {settingName}.");
        }

        return null;
    }

    /// <summary>
    /// Gets the values available to will be used to update a given setting.
    /// </summary>
    /// <param name="settingName">Unique identified <see cref="SettingsName"/> for the setting which returns the corresponding data.</param>
    /// <returns>
    /// Array of strings containing the available setting values.
    /// </returns>
    /// <exception cref="ArgumentNullException">Exception thrown when a null argument was passed into this function call.</exception>
    /// <exception cref="GetMetadataException">Exception thrown when unable to read metadata from core agent.</exception>
    public string[] GetSettingsAvailableValues(string settingName)
    {
        return this.GetAvailableValues(settingName);
    }

    /// <summary>
    /// Gets a configuration element from the BELVEDOR.
    /// For example we can get the IPower configuration using GetConfiguration&lt;IPower&gt;() method.
    /// </summary>
    /// <typeparam name="T">Configuration type to be returned.</typeparam>
    /// <returns>Corresponding element contract.</returns>
    public virtual T GetConfiguration<T>() where T : IContract
    {
        var primaryComponentType = typeof(T);

        try
        {
            // Creation failures are thrown from Lazy.Value, and Lazy caches the exception, so a
            // failed entry is removed from the map and the next call tries again.
            return (T)TypeToContractMaps.GetOrAdd(primaryComponentType, _ => new Lazy<IContract>(() => PluginSettings.GetClient<T>(PluginCommandRouterId.System)))
                .Value;
        }
        catch (ServiceUnavailableException ex)
        {
            TypeToContractMaps.TryRemove(primaryComponentType, out _);
            this._log?.Error(ex, $"{nameof(this.GetConfiguration)} for {primaryComponentType.Name} raised an exception. Underlying service is Unavailable. {ex.Message} ");
            throw new ServiceUnavailableException($"{nameof(this.GetConfiguration)} for {primaryComponentType.Name} raised an exception. Underlying service is Unavailable. {ex.Message} ", ex);
        }
        catch (Exception ex)
        {
            TypeToContractMaps.TryRemove(primaryComponentType, out _);
            this._log?.Error(ex, $"{nameof(this.GetConfiguration)} for {primaryComponentType.Name} raised an exception. {ex.Message} ");
            throw new Exception($"{nameof(this.GetConfiguration)} for {primaryComponentType.Name} raised an exception. {ex.Message} ", ex);
        }
    }

    /// <summary>
    /// Resets the configuration tree.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void ResetConfiguration()
    {
        // Drops every cached client so the next GetConfiguration creates fresh ones, for all
        // instances.
        TypeToContractMaps.Clear();
    }

    /// <summary>
    /// Gets all settings from client agent.
    /// </summary>
    /// <returns>
    /// Returns a string of settings from client agent.
    /// </returns>
    public string GetAllSettings(string pluginName)
    {
        // Any failure returns null, the same as an empty item list from the agent, so callers
        // cannot tell the two apart.
        try
        {
            var itemList = this.Settings.GetItemList();
            if (itemList == null)
            {
                return null;
            }

            var settingsObject = new Dictionary<string, Dictionary<string, string>>();
            foreach (var item in itemList)
            {
                // Items without metadata or marked internal are skipped.
                if (item.Metadata != null && !item.Metadata.IsInternal)
                {
                    if (!this.ShouldExclude(item.Name.Invariant.ToString()))
                    {
                        // Only "Power" and "PresenceDetection" yield entries; any other plugin
                        // name produces "{}".
                        if (pluginName == "Power")
                        {
                            if (item.Name.Invariant.ToString().Contains("SystemPowerConfiguration") ||
                                item.Name.Invariant.ToString().Contains("DynamicCharge") ||
                                item.Name.Invariant.ToString().Contains("BatteryExtender"))
                            {
                                if (!item.Name.Invariant.ToString().Contains("LorveVan"))
                                {
                                    // Substring(1) drops the first character, so
                                    // "IProximitySensor.WalkAwayLock" is keyed as
                                    // "ProximitySensor.WalkAwayLock". Names that collide after
                                    // this overwrite earlier entries.
                                    settingsObject[item.Name.Invariant.ToString().Substring(1)] = new Dictionary<string, string>
                                    {
                                        { "Value", item.Value.Invariant?.ToString() },
                                        { "Locked", item.Metadata.IsLocked.ToString() },
                                        { "ClientName", "RalveZa" },
                                        { "Message", "none" }
                                    };
                                }
                            }
                        }
                        else if (pluginName == "PresenceDetection")
                        {
                            if (item.Name.Invariant.ToString().Contains("ProximitySensor"))
                            {
                                if (!item.Name.Invariant.ToString().Contains("LorveVan"))
                                {
                                    settingsObject[item.Name.Invariant.ToString().Substring(1)] = new Dictionary<string, string>
                                    {
                                        { "Value", item.Value.Invariant?.ToString() },
                                        { "Locked", item.Metadata.IsLocked.ToString() },
                                        { "ClientName", "RalveZa" },
                                        { "Message", "none" }
                                    };
                                }
                            }
                        }
                    }
                }
            }
            return JsonConvert.SerializeObject(settingsObject);
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"GetAllSettings: Exception while reading all settings for the plugin '{pluginName}'.");
            return null;
        }
    }

    /// <summary>
    /// Resolved on every access, through the shared cache in GetConfiguration.
    /// </summary>
    private ISettings Settings => this.GetConfiguration<ISettings>();

    private string[] GetAvailableValues(string settingName)
    {
        var metaData = this.GetSettingsItemMetaData(settingName);
        if (metaData == null)
        {
            throw new GetMetadataException($"Could not obtain settings metada from core: {settingName}.");
        }

        // The metadata holds the invariant form of each supported value.
        return metaData.SupportedValues;
    }

    private SettingsBaseItemMetadata GetSettingsItemMetaData(string settingName)
    {
        if (string.IsNullOrWhiteSpace(settingName))
        {
            throw new ArgumentNullException(nameof(settingName));
        }

        return this.Execute(() =>
        {
            var item = this.Settings.GetItem(new SettingsName(settingName));

            return item?.Metadata;
        });
    }

    /// <summary>
    /// Funnels agent calls through one error policy: dependency faults become
    /// DependencyFailureException, FailResult errors pass through, anything else is rewrapped.
    /// </summary>
    private T Execute<T>(Func<T> actionToExecute)
    {
        try
        {
            return actionToExecute();
        }
        catch (FaultException<DependencyFailurePluginStateDetail> ex)
        {
            this._log?.Error(ex, $"Execute {actionToExecute} threw an exception due to Dependency Failure.");
            throw new DependencyFailureException(new DependencyFailurePluginStateData(ex.Detail));
        }
        catch (ServiceResultException ex)
        {
            this._log?.Error(ex, $"Execute {actionToExecute} threw an exception due to FailResult.");
            throw;
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"Execute {actionToExecute} threw an exception");

            // Rewrapping keeps only the message; the inner exception and stack trace are lost from
            // the thrown exception, though both are logged above.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Suggestions, sticky banner and URL items of the optimizer configuration are left out of the
    /// GetAllSettings output.
    /// </summary>
    private bool ShouldExclude(string name)
    {
        if (name.Contains("ILorveVan"))
        {
            if (name.Contains("Suggestions") || name.Contains("StickyBanners") || name.Contains("Urls"))
            {
                return true;
            }
        }

        return false;
    }
}
