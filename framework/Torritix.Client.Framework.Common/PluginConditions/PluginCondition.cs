namespace Torritix.Client.Framework.Common.PluginConditions
{
    /// <summary>
    /// The condition a plugin reports; its kind is its type.
    /// </summary>
    public abstract class PluginCondition
    {
        public override string ToString() => GetType().Name;
    }

    public class PluginStartedCondition : PluginCondition
    {
    }

    public class PluginRunningCondition : PluginCondition
    {
    }

    public class PluginErrorCondition : PluginCondition
    {
    }

    public class PluginStoppedCondition : PluginCondition
    {
    }
}
