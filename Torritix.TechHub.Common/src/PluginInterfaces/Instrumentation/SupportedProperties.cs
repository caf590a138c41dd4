using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>The type of each system global's value, as the system globals provider publishes it.</summary>
public static class SupportedProperties
{
    public static IReadOnlyDictionary<GlobalProperty, Type> PropertyTypes { get; } = new Dictionary<GlobalProperty, Type>
    {
        [GlobalProperty.PowerState] = typeof(PowerStatus),
        [GlobalProperty.FormFactor] = typeof(FormFactor),
        [GlobalProperty.Manufacturer] = typeof(Manufacturer),
        [GlobalProperty.ServiceTag] = typeof(string),
        [GlobalProperty.MsbAcpiEnabled] = typeof(bool),
    };
}
