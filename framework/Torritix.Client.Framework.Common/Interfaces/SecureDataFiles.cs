using System;
using System.IO;
using System.Text.Json;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The agent's secure data: one JSON file per key under the agent data directory's SecureData folder.
    /// </summary>
    internal static class SecureDataFiles
    {
        private static string PathOf(IAgent agent, string key) =>
            Path.Combine(agent.AgentConfig.AgentDataDirectory, "SecureData", Uri.EscapeDataString(key) + ".json");

        internal static object Load(IAgent agent, Type type, string key)
        {
            var path = PathOf(agent, key);
            return File.Exists(path) ? JsonSerializer.Deserialize(File.ReadAllText(path), type) : null;
        }

        internal static bool Save(IAgent agent, object value, string key)
        {
            var path = PathOf(agent, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object)));
            return true;
        }

        internal static void Delete(IAgent agent, string key) => File.Delete(PathOf(agent, key));
    }
}
