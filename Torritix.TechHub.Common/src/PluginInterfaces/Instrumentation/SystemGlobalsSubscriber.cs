using System.Reflection;
using Newtonsoft.Json;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>
/// Keeps a collector's [SystemGlobal] properties set to the system globals provider's values: the current
/// value once the provider starts, then every update it raises.
/// </summary>
public class SystemGlobalsSubscriber : ISystemGlobalsSubscriber
{
    private readonly object _owner;
    private readonly IDtpLog? _log;
    private readonly Dictionary<GlobalProperty, List<PropertyInfo>> _subscriptions = [];
    private ISystemGlobalsProvider? _provider;

    public SystemGlobalsSubscriber(object owner, IDtpLog? log)
    {
        _owner = owner;
        _log = log;
        var pluginManager = AgentInstance.Current?.PluginManager;
        if (pluginManager != null)
        {
            pluginManager.PluginsStarted += OnPluginsStarted;
        }
    }

    public bool SubscribeToProperty(GlobalProperty property, PropertyInfo propertyInfo)
    {
        lock (_subscriptions)
        {
            if (!_subscriptions.TryGetValue(property, out var list))
            {
                _subscriptions[property] = list = [];
            }

            list.Add(propertyInfo);
        }

        if (_provider != null)
        {
            _ = SetInitialValueAsync(property);
        }

        return true;
    }

    private void OnPluginsStarted(object? sender, PluginsStartedEventArgs e)
    {
        if (_provider != null || e.ChangedPlugins.OfType<ISystemGlobalsProvider>().FirstOrDefault() is not { } provider)
        {
            return;
        }

        _provider = provider;
        _provider.PropertyUpdateEvent += (_, args) => SetValue(args.Property, args.SerializedValue, args.ValueType);
        List<GlobalProperty> properties;
        lock (_subscriptions)
        {
            properties = [.. _subscriptions.Keys];
        }

        foreach (var property in properties)
        {
            _ = SetInitialValueAsync(property);
        }
    }

    private async Task SetInitialValueAsync(GlobalProperty property)
    {
        try
        {
            var (serialized, type) = await _provider!.GetInitialValueAsync(property, CancellationToken.None);
            SetValue(property, serialized, type);
        }
        catch (Exception ex)
        {
            _log?.Warning(ex, $"No initial value for the system global {property}");
        }
    }

    private void SetValue(GlobalProperty property, string serialized, Type type)
    {
        List<PropertyInfo> targets;
        lock (_subscriptions)
        {
            if (!_subscriptions.TryGetValue(property, out var list))
            {
                return;
            }

            targets = [.. list];
        }

        foreach (var target in targets)
        {
            try
            {
                target.SetValue(target.GetMethod?.IsStatic == true ? null : _owner, JsonConvert.DeserializeObject(serialized, target.PropertyType));
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"Failed to set {target.Name} from the system global {property}");
            }
        }
    }
}
