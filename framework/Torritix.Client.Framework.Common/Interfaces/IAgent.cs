using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The agent as its plugins see it.
    /// </summary>
    public interface IAgent : ILogFactory, IPluginManagerExposer
    {
        IAgentConfig AgentConfig { get; }

        string CompanyName => AgentConfig?.CompanyName;

        string ProductName => AgentConfig?.ProductName;

        string ServiceName => AgentConfig?.ServiceName;

        string AgentDataDirectory => AgentConfig?.AgentDataDirectory;

        /// <summary>
        /// Starts the plugins and blocks until the agent is stopped.
        /// </summary>
        void RunAndBlock();

        /// <summary>
        /// Asks the agent to stop its plugins; <see cref="RunAndBlock"/> returns once they have stopped.
        /// </summary>
        void StopAgent();

        void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler);

        void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler);

        /// <summary>
        /// Calls the handlers registered for <paramref name="eventId"/>, on this thread when
        /// <paramref name="synchronous"/>, else on the thread pool.
        /// </summary>
        void RaiseEvent(string eventId, object sender, EventManagerArgs args, bool synchronous = true);

        /// <summary>
        /// Keeps a named value for the plugins of this agent (the start arguments, for one).
        /// </summary>
        void DynamicValueSet(string name, object value);

        /// <summary>
        /// Loads, saves and deletes a value the agent keeps for its plugins across restarts.
        /// </summary>
        object SecureDataLoad(Type type, string key) => SecureDataFiles.Load(this, type, key);

        bool SecureDataSave(object value, string key) => SecureDataFiles.Save(this, value, key);

        void SecureDataDelete(string key) => SecureDataFiles.Delete(this, key);

        /// <summary>
        /// The product's registry key, HKLM\SOFTWARE\&lt;company&gt;\&lt;product&gt; (Windows only).
        /// </summary>
        Microsoft.Win32.RegistryKey RegKeyAppProduct =>
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey($@"SOFTWARE\{AgentConfig.CompanyName}\{AgentConfig.ProductName}");
    }

    /// <summary>
    /// Gives the plugin manager of an agent or console.
    /// </summary>
    public interface IPluginManagerExposer
    {
        IPluginManager PluginManager { get; }
    }
}
