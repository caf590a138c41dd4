using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Analytics.Common.Methods;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

/// <summary>
/// An alerter: its [AlertMethod] methods, each returning <c>List&lt;AlertDatatypeItem&lt;TAlert&gt;&gt;</c> and taking
/// (ItemId, the alert's parameters, its [AlertDependencies] record, CancellationToken), are registered by the alert
/// datatype they produce and run by <see cref="RunAlert"/> for each client's parameters.
/// </summary>
public abstract class BaseAlerterPlugin : BaseAnalyticsMethodRegistration<AlertDatatypeMetadata>, IAlerter, IAgentPlugin
{
    private readonly AgentPluginInfo AgentPluginInfo;

    protected BaseAlerterPlugin(string logId)
        : base(logId)
    {
        var pluginAttribute = GetType().GetPluginAttribute();
        AgentPluginInfo = new AgentPluginInfo
        {
            PluginName = pluginAttribute.Name,
            PluginGuid = pluginAttribute.Id,
            PluginVersion = pluginAttribute.Version,
            PluginDescription = pluginAttribute.Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174",
        };
        FindAndRegisterMethods<AlertMethodAttribute>(pluginAttribute.Id, pluginAttribute.GetVersion());
    }

    public IEnumerable<IAlertDatatypeMetadata> GetDatatypeMetadata() => DatatypeMetadata.Values;

    public Dictionary<ClientAppId, IEnumerable<(IAlertParameters, IAlertDatatypeItem)>> RunAlert(DatatypeId datatypeId, ItemId itemId,
        Dictionary<ClientAppId, IAlertParameters> parameters, Dictionary<Type, IEnumerable<SampleData>> dependencies, CancellationToken ct)
    {
        var metadata = DatatypeMetadata[datatypeId];
        // The dependency record takes one sample list per dependency datatype, in the order of the datatype's rules.
        var samples = metadata.DependencyRules.Select(r => r.DatatypeType).Distinct()
            .Select(t => Transformers[t].Invoke(this, [dependencies.GetValueOrDefault(t) ?? []]))
            .ToArray();
        var dependencyRecord = ParametersConstructors[datatypeId].Invoke(samples);
        return parameters.ToDictionary(
            p => p.Key,
            p => ((IEnumerable<IAlertDatatypeItem>)Invoke(MethodMap[datatypeId], [itemId, p.Value, dependencyRecord, ct]))
                .Select(item => (p.Value, item)).ToList().AsEnumerable());
    }

    public AgentPluginInfo GetAgentPluginInfo() => AgentPluginInfo;

    public void OnStartPlugin()
    {
    }

    public void OnStopPlugin()
    {
    }

    protected override bool ValidateReturnType(Type returnType, out Type datatypeType)
    {
        var valid = returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(List<>)
            && returnType.GetGenericArguments()[0] is { IsGenericType: true } item && item.GetGenericTypeDefinition() == typeof(AlertDatatypeItem<>);
        datatypeType = valid ? returnType.GetGenericArguments()[0].GetGenericArguments()[0] : null!;
        return valid;
    }

    protected override bool ValidateMethodArguments(ParameterInfo[] parameters, AlertDatatypeMetadata metadata, out Type dependenciesType,
        out List<string> missingParameters)
    {
        missingParameters = [];
        if (parameters.Length < 1 || parameters[0].ParameterType != typeof(ItemId)) { missingParameters.Add(nameof(ItemId)); }
        if (parameters.Length < 2 || parameters[1].ParameterType != metadata.AlertParametersType) { missingParameters.Add(metadata.AlertParametersType.Name); }
        if (parameters.Length < 3 || parameters[2].ParameterType.GetCustomAttribute<AlertDependenciesAttribute>() == null) { missingParameters.Add("[AlertDependencies] record"); }
        if (parameters.Length < 4 || parameters[3].ParameterType != typeof(CancellationToken)) { missingParameters.Add(nameof(CancellationToken)); }
        dependenciesType = parameters.Length > 2 ? parameters[2].ParameterType : null!;
        return missingParameters.Count == 0;
    }

    // Rethrows what the alert method throws, not the reflection wrapper.
    private object Invoke(MethodInfo method, object[] arguments)
    {
        try
        {
            return method.Invoke(this, arguments)!;
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
            throw;
        }
    }
}
