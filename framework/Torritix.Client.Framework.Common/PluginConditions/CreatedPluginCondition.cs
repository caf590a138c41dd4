namespace Torritix.Client.Framework.Common.PluginConditions
{
    /// <summary>
    /// A plugin constructed and not started yet.
    /// </summary>
    public class CreatedPluginCondition : PluginCondition
    {
    }
}
