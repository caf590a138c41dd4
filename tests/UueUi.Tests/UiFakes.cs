using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;

namespace UueUi.Tests;

internal sealed class ListLog : ILog, ILogFactory
{
    public List<string> Lines { get; } = new();
    public ILog CreateLogger(string logId, Type type) => this;
    public ILog CreateLog(string logId, Type type = null) => this;
    public void Trace(string message) => Lines.Add(message);
    public void Trace(Exception exception, string message = null) => Lines.Add(message);
    public void Debug(string message) => Lines.Add(message);
    public void Debug(Exception exception, string message = null) => Lines.Add(message);
    public void Info(string message) => Lines.Add(message);
    public void Info(Exception exception, string message = null) => Lines.Add(message);
    public void Warning(string message) => Lines.Add(message);
    public void Warning(Exception exception, string message = null) => Lines.Add(message);
    public void Error(string message) => Lines.Add(message);
    public void Error(Exception exception, string message = null) => Lines.Add(message);
    public void Error(string message, Exception exception) => Lines.Add(message);
}

/// <summary>The console's page queue and page switcher: records what the plugins ask of them.</summary>
internal sealed class FakePages : IHomePagePluginPrioritization, IShowPluginManager
{
    public List<(PrioritizedShowPlugin Plugin, int Priority)> Queued { get; } = new();
    public List<string> Calls { get; } = new();
    public void Enqueue(PrioritizedShowPlugin plugin, int priority) => Queued.Add((plugin, priority));
    public void ShowPluginById(string pluginId) => Calls.Add(pluginId);
    public void ShowHomePage() => Calls.Add(nameof(ShowHomePage));
    public void HideTakeoverPlugin() => Calls.Add(nameof(HideTakeoverPlugin));
    public void GoBack() => Calls.Add(nameof(GoBack));
}
