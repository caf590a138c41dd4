namespace Torritix.TechHub.Common.Attributes;

/// <summary>
/// Marks a DTP plugin and names the plugin interface it is hosted as (038's Orchestrator: IAgentPlugin).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class DtpPluginAttribute<TPlugin> : DtpPluginAttribute
{
    public DtpPluginAttribute(string id, string name = null, string description = null)
        : base(id, name, description)
    {
    }
}
