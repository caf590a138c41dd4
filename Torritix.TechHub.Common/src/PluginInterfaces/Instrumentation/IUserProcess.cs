using Torritix.Client.Framework.Common;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Defines a plugin running in the user process.</summary>
public interface IUserProcess : IFrameworkPlugin
{
    /// <summary>Publishes a message.</summary>
    /// <param name="name">The message name.</param>
    /// <param name="message">The message content.</param>
    void PublishMessage(string name, string message);
}
