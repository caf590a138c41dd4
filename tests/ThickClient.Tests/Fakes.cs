using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;

namespace ThickClient.Tests;

internal sealed class NullLog : ILog
{
    public void Trace(string message) { }
    public void Trace(Exception exception, string message = null) { }
    public void Debug(string message) { }
    public void Debug(Exception exception, string message = null) { }
    public void Info(string message) { }
    public void Info(Exception exception, string message = null) { }
    public void Warning(string message) { }
    public void Warning(Exception exception, string message = null) { }
    public void Error(string message) { }
    public void Error(Exception exception, string message = null) { }
    public void Error(string message, Exception exception) { }
}

/// <summary>A console whose plugin manager holds the given plugins and raises PluginsStarted on demand.</summary>
internal sealed class FakeConsole : IConsole, IPluginManager
{
    public List<object> Plugins { get; } = new();
    public List<string> RaisedEvents { get; } = new();
    public IPluginManager PluginManager => this;
    public IConsoleConfig ConsoleConfig { get; set; } = new ConsoleConfig();
    public string ConsoleDataDirectory => Path.GetTempPath();
    public event EventHandler<PluginsStartedEventArgs> PluginsStarted;
    public event EventHandler<PluginsStoppedEventArgs> PluginsStopped;

    public void Start(params IFrameworkPlugin[] plugins)
    {
        Plugins.AddRange(plugins);
        Announce(plugins);
    }

    /// <summary>Raises PluginsStarted for plugins the manager does not hand out.</summary>
    public void Announce(params IFrameworkPlugin[] plugins) => PluginsStarted?.Invoke(this, new PluginsStartedEventArgs(this, plugins));

    public ILog CreateLogger(string logId, Type type) => new NullLog();
    public ILog CreateLog(string logId, Type type = null) => new NullLog();
    public void RaiseEvent(string eventId, object sender, EventManagerArgs args) => RaisedEvents.Add(eventId);
    public void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler) { }
    public void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler) { }
    public void ShowHomePage() { }
    public void ShowPage(Type pageType) { }
    public void ShowPluginById(string pluginId) { }

    public IFrameworkPlugin FindPluginByType(Type type, PluginResolution resolution = PluginResolution.Default) => FindPluginsByType(type, resolution).FirstOrDefault();
    public T FindPluginByType<T>(PluginResolution resolution = PluginResolution.Default) => Plugins.OfType<T>().FirstOrDefault();
    public List<IFrameworkPlugin> FindPluginsByType(Type type, PluginResolution resolution = PluginResolution.Default) => Plugins.Where(type.IsInstanceOfType).Cast<IFrameworkPlugin>().ToList();
    public Task<T> FindPluginByTypeAsync<T>(PluginResolution resolution = PluginResolution.Default) => Task.FromResult(FindPluginByType<T>(resolution));
    public Task<List<IFrameworkPlugin>> FindPluginsByTypeAsync(Type type, PluginResolution resolution = PluginResolution.Default) => Task.FromResult(FindPluginsByType(type, resolution));
    public IFrameworkPlugin FindPluginByGuid(Guid id) => null;
    public AgentPluginInfo GetPluginInfo(IFrameworkPlugin plugin) => null;
}

internal sealed class InlineDispatcher : IDispatcherWrapper
{
    public void Invoke(Action action) => action();

    public Task InvokeAsync(Action action)
    {
        action();
        return Task.CompletedTask;
    }
}
