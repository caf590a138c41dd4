using System.Reflection;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Allows objects to inform an implementation of ISystemGlobalsProvider their intent to subscribe to an GlobalProperty.</summary>
public interface ISystemGlobalsSubscriber
{
    /// <summary>Inform an implementation of ISystemGlobalsProvider if the subscriber intent to subscribe to the specified GlobalProperty.</summary>
    /// <param name="property">The GlobalProperty the subscriber is requesting to subscribe to.</param>
    /// <param name="propertyInfo">Information about the property to assign the value from the provider.  Note the consumer must respect if declared as (private set) or (get only).</param>
    /// <returns>True if the subscriber intends to subscribe, false if they do not.</returns>
    bool SubscribeToProperty(GlobalProperty property, PropertyInfo propertyInfo);
}
