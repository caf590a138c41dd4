namespace Torritix.Client.Framework.UX.WPF.Console.LaunchTypes
{
    /// <summary>
    /// How the console was launched.
    /// </summary>
    public interface IConsoleLaunchInfo
    {
        ConsoleLaunchType ConsoleLaunchType { get; }
    }

    /// <summary>
    /// A way the console is launched (its launch arguments).
    /// </summary>
    public abstract class ConsoleLaunchType
    {
    }

    /// <summary>
    /// A plain launch to the home page.
    /// </summary>
    public class DefaultLaunchType : ConsoleLaunchType
    {
    }

    /// <summary>
    /// A launch that opens a new window on the page of a plugin (a notification's action, for one).
    /// </summary>
    public class NewWindowLaunchType : ConsoleLaunchType
    {
        public NewWindowLaunchType(System.Guid pluginId)
        {
            PluginId = pluginId;
        }

        public System.Guid PluginId { get; }
    }
}
