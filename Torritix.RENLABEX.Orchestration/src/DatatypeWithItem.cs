using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

namespace Torritix.RENLABEX.Orchestration;

/// <summary>A collected item with the datatype class its id maps to.</summary>
public record CollectionDatatypeWithItem(Type Type, ICollectionDatatypeItem DatatypeItem);

/// <summary>An analysis item with the datatype class its id maps to.</summary>
public record AnalysisDatatypeWithItem(Type Type, IAnalysisDatatypeItem Value);

/// <summary>An alert item with the datatype class its id maps to and the parameters (JSON) it was raised with.</summary>
public record AlertDatatypeWithItem(Type Type, IAlertDatatypeItem Value, string Parameters);
