namespace Torritix.D3.WinSvc.Plugins.SAPlugin
{
    /// <summary>The tags the SA plugin's log lines carry (by name) for information and errors.</summary>
    internal static class SAPluginInfo
    {
    }

    internal static class SAPluginError
    {
    }
}
