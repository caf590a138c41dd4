using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// Who asked for a notification (plugin), which notification, and for which user (null: every user).
    /// </summary>
    [Serializable]
    public class NotificationParameters
    {
        [JsonConstructor]
        public NotificationParameters(Guid pluginId, Guid notificationId, string? sid)
        {
            PluginId = pluginId;
            NotificationId = notificationId;
            Sid = sid;
        }

        public Guid PluginId { get; }

        public Guid NotificationId { get; }

        public string? Sid { get; }
    }

    /// <summary>
    /// The text of a toast. A click hands <see cref="Arguments"/> back to the requesting plugin, or, without
    /// arguments, launches <see cref="ProtocolUri"/>.
    /// </summary>
    [Serializable]
    public class BodyParameters
    {
        public string Title { get; set; }

        public string Body { get; set; }

        public Dictionary<string, string>? Arguments { get; set; }

        public string? ProtocolUri { get; set; }
    }

    public interface IButtonParameters
    {
        string Text { get; }

        string? Name { get; }

        Dictionary<string, string>? Arguments { get; }

        string? ProtocolUri { get; }
    }

    [Serializable]
    public class ButtonParameters : IButtonParameters
    {
        public string Text { get; set; }

        public string? Name { get; set; }

        public Dictionary<string, string>? Arguments { get; set; }

        public string? ProtocolUri { get; set; }
    }

    [Serializable]
    public class NewNotificationWithButtonsParameters
    {
        public BodyParameters BodyParameters { get; set; }

        public ButtonParameters Button1Parameters { get; set; }

        public ButtonParameters Button2Parameters { get; set; }
    }

    [Serializable]
    public class UpdateProgressBarParameters
    {
        public string Status { get; set; }

        /// <summary>Progress from 0 to 1.</summary>
        public double? Progress { get; set; }

        public string? ValueStringOverride { get; set; }
    }

    [Serializable]
    public class NewProgressBarParameters : UpdateProgressBarParameters
    {
        public BodyParameters BodyParameters { get; set; }
    }

    [Serializable]
    public class NewProgressBarWithButtonsParameters : NewProgressBarParameters
    {
        public ButtonParameters Button1Parameters { get; set; }

        public ButtonParameters Button2Parameters { get; set; }
    }
}
