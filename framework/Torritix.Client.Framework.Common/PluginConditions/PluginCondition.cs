namespace Torritix.Client.Framework.Common.PluginConditions
{
    /// <summary>
    /// The condition a plugin reports; its kind is its type.
    /// </summary>
    public abstract class PluginCondition
    {
        /// <summary>What the reporting plugin says about the condition, if anything.</summary>
        public string Message { get; set; }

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
