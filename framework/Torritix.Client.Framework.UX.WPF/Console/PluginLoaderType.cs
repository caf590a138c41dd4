namespace Torritix.Client.Framework.UX.WPF.Console
{
    /// <summary>
    /// How the console loads its plugins.
    /// </summary>
    public enum PluginLoaderType
    {
        InProc,
    }
}
