using System;
using System.Text;

namespace Torritix.Client.Framework.UX.Common.DataModel
{
    public enum MessageID
    {
        Astak = 1,
    }

    public enum CommandType
    {
        Internal = 0,
        External = 1,
    }

    public enum InternalCommand
    {
        ShowPlugin = 1,
    }

    /// <summary>A message: its id and its parameters (JSON).</summary>
    public class Root
    {
        public Root(int messageId, string parameters)
        {
            MessageId = messageId;
            Parameters = parameters;
        }

        public int MessageId { get; }

        public string Parameters { get; }
    }

    /// <summary>A command: its type, id and data (JSON).</summary>
    public class ParamModel
    {
        public ParamModel(CommandType commandType, int commandId, string data)
        {
            CommandType = commandType;
            CommandId = commandId;
            Data = data;
        }

        public CommandType CommandType { get; }

        public int CommandId { get; }

        public string Data { get; }
    }

    /// <summary>Opens the client on a plugin, with the plugin's parameter and priority.</summary>
    public class ShowPluginCommand
    {
        public ShowPluginCommand(Guid pluginId, string? pluginParameter, int pluginPriority)
        {
            PluginId = pluginId;
            PluginParameter = pluginParameter;
            PluginPriority = pluginPriority;
        }

        public Guid PluginId { get; }

        public string? PluginParameter { get; }

        public int PluginPriority { get; }
    }
}

namespace Torritix.Client.Framework.UX.Common.Helpers
{
    public static class Base64Helper
    {
        public static string Base64Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }
}
