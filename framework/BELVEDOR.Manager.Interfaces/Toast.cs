using System;
using System.Collections.Generic;

namespace BELVEDOR.Manager.Interfaces
{
    // What the systray puts on a toast: its text, progress bar and buttons. A click hands the arguments back,
    // or, without arguments, launches the protocol URI.

    public class ToastNotificationBody
    {
        public ToastNotificationBody(string title, string body, Dictionary<string, string> arguments)
        {
            Title = title;
            Body = body;
            Arguments = arguments;
        }

        public ToastNotificationBody(string title, string body, string? protocolUri)
        {
            Title = title;
            Body = body;
            ProtocolUri = protocolUri;
        }

        public string Title { get; }
        public string Body { get; }
        public Dictionary<string, string>? Arguments { get; }
        public string? ProtocolUri { get; }
    }

    public class ToastNotificationProgressBar
    {
        public ToastNotificationProgressBar(string status, double progress)
        {
            Status = status;
            Progress = progress;
        }

        public ToastNotificationProgressBar(string status, string valueStringOverride, double progress)
            : this(status, progress)
        {
            ValueStringOverride = valueStringOverride;
        }

        public string Status { get; }
        public string? ValueStringOverride { get; }
        public double Progress { get; }
    }

    public class ToastNotificationButton
    {
        public ToastNotificationButton(string text, string? name, Dictionary<string, string> arguments)
        {
            Text = text;
            Name = name;
            Arguments = arguments;
        }

        public ToastNotificationButton(string text, string? protocolUri)
        {
            Text = text;
            ProtocolUri = protocolUri;
        }

        public string Text { get; }
        public string? Name { get; }
        public Dictionary<string, string>? Arguments { get; }
        public string? ProtocolUri { get; }
    }
}
