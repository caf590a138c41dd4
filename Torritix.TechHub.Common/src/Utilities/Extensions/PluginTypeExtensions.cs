using System.Reflection;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Common.Utilities.Extensions;

/// <summary>
/// Reflection helpers over plugin classes: their plugin attribute and their marked methods.
/// </summary>
public static class PluginTypeExtensions
{
    private const BindingFlags AllMethods = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>The [Plugin] (or [DtpPlugin]) attribute of the type; throws when it has none.</summary>
    public static PluginAttribute GetPluginAttribute(this Type type)
        => type.GetCustomAttribute<PluginAttribute>(false) ?? throw new DtpException($"{type.Name} carries no plugin attribute.");

    public static Guid GetId(this PluginAttribute attribute) => attribute.Id;

    /// <summary>The attribute's version, or null when it names none.</summary>
    public static Version GetVersion(this PluginAttribute attribute)
        => string.IsNullOrEmpty(attribute.Version) ? null : Version.Parse(attribute.Version);

    public static IEnumerable<MethodInfo> GetMethodsWithAttribute<T>(this Type type) where T : Attribute
        => type.GetMethods(AllMethods).Where(m => m.GetCustomAttribute<T>() != null);

    public static IEnumerable<(MethodInfo, T)> GetMethodsAndAttribute<T>(this Type type) where T : Attribute
        => type.GetMethods(AllMethods)
               .Select(m => (m, m.GetCustomAttribute<T>()))
               .Where(p => p.Item2 != null)
               .Select(p => (p.m, p.Item2!));

    public static T? GetFirstOrNull<T>(this IEnumerable<Attribute> attributes) where T : Attribute
        => attributes.OfType<T>().FirstOrDefault();
}
