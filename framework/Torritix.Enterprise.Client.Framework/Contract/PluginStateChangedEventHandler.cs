namespace Torritix.Enterprise.Client.Framework.Contract.Common
{
    /// <summary>
    /// Raised by a plugin whose contract state changes.
    /// </summary>
    public delegate void PluginStateChangedEventHandler(object sender, PluginStateChangedEventArgs e);
}
