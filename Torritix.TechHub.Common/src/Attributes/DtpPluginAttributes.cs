using Torritix.Client.Framework.Common.Annotations;

namespace Torritix.TechHub.Common.Attributes;

/// <summary>
/// Marks a DTP plugin; the Unified Agent hosts it like any [Plugin].
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class DtpPluginAttribute : PluginAttribute
{
    public DtpPluginAttribute(string id, string name = null, string description = null)
        : base(id, name)
    {
        Description = description;
        // The DTP plugins report the platform's version (a plugin may name its own).
        Version = "3.1.3.8174";
    }
}

/// <summary>
/// Names the DTP platform as the plugin's publisher.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class DtpPublisherAttribute : PublisherAttribute
{
    public DtpPublisherAttribute()
    {
        Name = "TechHub";
    }
}
