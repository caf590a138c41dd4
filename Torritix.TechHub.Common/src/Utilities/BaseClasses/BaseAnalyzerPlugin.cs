using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.Utilities.Extensions;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

/// <summary>An analyzer the agent hosts: its plugin information and its analysis methods come from its plugin attribute and class.</summary>
public abstract class BaseAnalyzerPlugin : BaseAnalyzer, IAgentPlugin
{
    private readonly AgentPluginInfo AgentPluginInfo;

    protected BaseAnalyzerPlugin(string logId)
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
        FindAndRegisterMethods<AnalysisMethodAttribute>(pluginAttribute.Id, pluginAttribute.GetVersion());
    }

    public AgentPluginInfo GetAgentPluginInfo() => AgentPluginInfo;

    public void OnStartPlugin()
    {
    }

    public void OnStopPlugin()
    {
    }
}
