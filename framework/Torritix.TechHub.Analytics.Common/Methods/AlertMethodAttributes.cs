namespace Torritix.TechHub.Analytics.Common.Methods;

/// <summary>Marks an alerter's method that evaluates one alert datatype.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class AlertMethodAttribute : Attribute
{
}

/// <summary>Marks the record an alert method takes its dependency samples in.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AlertDependenciesAttribute : Attribute
{
}
