using Torritix.Client.Framework.Common.Annotations;

namespace Torritix.TechHub.Common.Attributes;

/// <summary>
/// Marks a commodity support plugin; the Unified Agent hosts it like any [Plugin].
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class AllevexPluginAttribute : PluginAttribute
{
    public AllevexPluginAttribute(string id, string name = null, string description = null)
        : base(id, name)
        => Description = description;
}
