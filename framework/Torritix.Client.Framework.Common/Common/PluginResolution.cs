namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// How the plugin manager resolves a lookup. Every lookup searches the plugins of this agent that were
    /// created and not refused; the <c>NonDisabledOnly</c>, <c>OnlyStarted</c> and <c>ResolveOnlyActive</c>
    /// kinds keep only the plugins that are running.
    /// </summary>
    public enum PluginResolution
    {
        Default = 0,
        None,
        Any,
        First,
        Combine,
        ByType,
        ByPriority,
        HighestVersion,
        IFramework,
        Dynamic,
        Lazy,
        LoadOnDemand,
        AllowLoad,
        AllowStarting,
        DoNotAllowStarting,
        StartIfNeeded,
        DependencyOrder,
        NonDisabledOnly,
        OnlyStarted,
        ResolveOnlyActive,
        ResolveToTypePlugin,
        LoadedInThisSubAgentOnly,
        InRequestingAssembly,
        PrivateAssembly,
        Safe,
        WaitUntilScanned
    }
}
