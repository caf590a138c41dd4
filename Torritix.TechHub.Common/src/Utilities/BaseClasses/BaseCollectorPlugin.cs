using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Configuration;

namespace Torritix.TechHub.Common.Utilities.BaseClasses;

/// <summary>
/// Base class for Collector plugins. 
/// </summary>
public class BaseCollectorPlugin : BaseCollector, IAgentPlugin, IFrameworkPlugin
{
    private readonly AgentPluginInfo AgentPluginInfo;

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseCollectorPlugin" /> class.
    /// </summary>
    /// <param name="logId">The identifier of the software component, for DTP logging purposes.</param>
    public BaseCollectorPlugin(string logId) :
        base(logId)
    {
        // The base constructor has already registered everything using this same attribute. new
        // Guid throws FormatException if Id is not a valid GUID string.
        var pluginAttribute = GetType().GetPluginAttribute();
        // PluginEnabled always starts as true.
        this.AgentPluginInfo = new AgentPluginInfo
        {
            PluginName = pluginAttribute.Name,
            PluginGuid = pluginAttribute.Id,
            PluginVersion = pluginAttribute.Version,
            PluginDescription = pluginAttribute.Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174",
        };
    }

    /// <summary>
    /// returns the agent plugin info.
    /// </summary>
    /// <returns>
    /// The agent plugin info.
    /// </returns>
    public AgentPluginInfo GetAgentPluginInfo()
    {
        return this.AgentPluginInfo;
    }

    /// <summary>
    /// Once the plugin is loaded, starts the plugin collection.
    /// </summary>
    public void OnStartPlugin()
    {
        // Goes through OnPluginStart so the session-zero skip applies.
        OnPluginStart();
    }

    /// <summary>
    /// Before the plugin is unloaded, stops the plugin collection.
    /// </summary>
    public void OnStopPlugin()
    {
        OnPluginStop();
    }

    /// <summary>
    /// Throws the Collection non-supported exception with given location.
    /// </summary>
    [DoesNotReturn]
    protected void ThrowDatatypeNotApplicableOn(string? location)
    {
        // A null location yields "The Datatype is not available on this computer".
        throw new DatatypeNotApplicableException("The Datatype is not available on " +  (location ?? "this computer"));
    }

    /// <summary>
    /// Throws the Collection non-supported exception for Cross OS operations.
    /// </summary>
    [DoesNotReturn]
    protected void ThrowDatatypeNotApplicableOnThisPlatform()
    {
        string os = "current OS";
        // Always yields "The Datatype is not available on the current OS platform"; the platform
        // is never detected.
        this.ThrowDatatypeNotApplicableOn($"the {os} platform");
    }
}
