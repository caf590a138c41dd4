namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Marks an object the plugin manager hands out: every plugin and every interface a plugin publishes.
    /// </summary>
    public interface IFrameworkPlugin
    {
    }
}
