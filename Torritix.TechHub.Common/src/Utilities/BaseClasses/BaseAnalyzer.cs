using System.Reflection;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

/// <summary>
/// An analyzer: its [AnalysisMethod] methods, each returning <c>List&lt;AnalysisDatatypeItem&lt;TAnalysis&gt;&gt;</c> and
/// taking (ItemId, from time, to time, its [AnalysisDependencies] record, CancellationToken), are registered by the
/// analysis datatype they produce and run by <see cref="RunAnalysis"/>.
/// </summary>
public abstract class BaseAnalyzer : BaseAnalyticsMethodRegistration<AnalysisDatatypeMetadata>, IAnalyzer
{
    /// <summary>Marks an analyzer's method that produces one analysis datatype.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AnalysisMethodAttribute : Attribute
    {
    }

    /// <summary>Marks the record an analysis method takes its dependency samples in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalysisDependenciesAttribute : Attribute
    {
    }

    protected BaseAnalyzer(string logId)
        : base(logId)
    {
    }

    public IEnumerable<IAnalysisDatatypeMetadata> GetDatatypeMetadata() => DatatypeMetadata.Values;

    public IEnumerable<IAnalysisDatatypeItem> RunAnalysis(DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
        Dictionary<Type, IEnumerable<SampleData>> dependencies, CancellationToken ct)
    {
        // The dependency record takes one sample list per dependency datatype, in the order of the datatype's rules.
        var samples = DatatypeMetadata[datatypeId].DependencyRules.Select(r => r.DatatypeType).Distinct()
            .Select(t => Transformers[t].Invoke(this, [dependencies.GetValueOrDefault(t) ?? []]))
            .ToArray();
        try
        {
            return (IEnumerable<IAnalysisDatatypeItem>)MethodMap[datatypeId].Invoke(this, [itemId, fromTime, toTime, ParametersConstructors[datatypeId].Invoke(samples), ct])!;
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            // Rethrows what the analysis method throws, not the reflection wrapper.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException);
            throw;
        }
    }

    protected override bool ValidateReturnType(Type returnType, out Type datatypeType)
    {
        var valid = returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(List<>)
            && returnType.GetGenericArguments()[0] is { IsGenericType: true } item && item.GetGenericTypeDefinition() == typeof(AnalysisDatatypeItem<>);
        datatypeType = valid ? returnType.GetGenericArguments()[0].GetGenericArguments()[0] : null!;
        return valid;
    }

    protected override bool ValidateMethodArguments(ParameterInfo[] parameters, AnalysisDatatypeMetadata metadata, out Type dependenciesType,
        out List<string> missingParameters)
    {
        missingParameters = [];
        if (parameters.Length < 1 || parameters[0].ParameterType != typeof(ItemId)) { missingParameters.Add(nameof(ItemId)); }
        if (parameters.Length < 3 || parameters[1].ParameterType != typeof(DateTimeOffset) || parameters[2].ParameterType != typeof(DateTimeOffset)) { missingParameters.Add("from and to times"); }
        if (parameters.Length < 4 || parameters[3].ParameterType.GetCustomAttribute<AnalysisDependenciesAttribute>() == null) { missingParameters.Add("[AnalysisDependencies] record"); }
        if (parameters.Length < 5 || parameters[4].ParameterType != typeof(CancellationToken)) { missingParameters.Add(nameof(CancellationToken)); }
        dependenciesType = parameters.Length > 3 ? parameters[3].ParameterType : null!;
        return missingParameters.Count == 0;
    }
}
