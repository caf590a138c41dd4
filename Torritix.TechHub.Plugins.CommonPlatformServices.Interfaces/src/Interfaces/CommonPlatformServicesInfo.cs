namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;

/// <summary>
/// Provides the identifying information of the plugin.
/// </summary>
public static class CommonPlatformServicesInfo
{
    /// <summary>
    /// The unique id of the plugin.
    /// </summary>
    public const string Id = "{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}";

    /// <summary>
    /// Define an <c>System.Guid</c> instance with <see cref="Id"/>.
    /// </summary>
    public static readonly Guid Guid = new(Id);
}
