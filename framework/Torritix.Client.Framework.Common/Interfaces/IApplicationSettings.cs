namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The settings of the application hosting a plugin, as its host hands them to the plugin's constructor.
    /// </summary>
    public interface IApplicationSettings
    {
    }
}
