using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

/// <summary>
/// A transmitter the transmission manager finds among the started plugins: its plugin information comes from its plugin
/// attribute, its start and stop reach <see cref="OnPluginStart"/> and <see cref="OnPluginStop"/>.
/// </summary>
public abstract class BaseTransmitterPlugin : DebugExProperty, ITransmitter, IAgentPlugin
{
    protected readonly IDtpLog _log;
    private readonly AgentPluginInfo AgentPluginInfo;

    protected BaseTransmitterPlugin(string logId)
    {
        _log = DtpLog.Create(logId);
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
    }

    public abstract Transmitter TransmitterSupport { get; }

    public abstract void Initialize(SystemEnvelope envelope, NetworkSettings networkSettings);

    public abstract Task<ITransmissionResultAction> TransmitDataAsync(TransmissionDataUnit dataUnit, CancellationToken ct);

    public AgentPluginInfo GetAgentPluginInfo() => AgentPluginInfo;

    public void OnStartPlugin() => OnPluginStart();

    public void OnStopPlugin() => OnPluginStop();

    protected virtual void OnPluginStart()
    {
    }

    protected virtual void OnPluginStop()
    {
    }

    /// <summary>The transmitter's name, version and the process it runs in, for the log.</summary>
    protected string GetTransmissionInfo() => $"{AgentPluginInfo.PluginName} {AgentPluginInfo.PluginVersion} (pid {Environment.ProcessId})";
}
