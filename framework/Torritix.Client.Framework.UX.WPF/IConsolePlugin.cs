using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>
    /// A plugin the console creates ([Plugin] class of a console plugin assembly).
    /// </summary>
    public interface IConsolePlugin : IFrameworkPlugin
    {
    }

    /// <summary>
    /// A console plugin the console starts after creating its plugins and stops when it closes.
    /// </summary>
    public interface IConsoleStartStopPlugin : IConsolePlugin
    {
        void OnStartPlugin();

        void OnStopPlugin();
    }

    /// <summary>
    /// A page plugin the console tells as it navigates to it (activated, then shown) and away from it (deactivated).
    /// </summary>
    public interface IConsolePluginSupportsActivations : IConsolePlugin
    {
        void OnActivated();

        /// <summary>
        /// Called after <see cref="OnActivated"/>, when the page is shown.
        /// </summary>
        void OnShown();

        void OnDeactivated();
    }

    /// <summary>
    /// A console plugin that shows a page: the console creates <see cref="PageType"/> and shows it under <see cref="HeaderText"/>.
    /// </summary>
    public interface IConsolePagePlugin : IConsolePlugin
    {
        string HeaderText { get; }

        Type PageType { get; }
    }

    /// <summary>
    /// A page plugin whose page takes over the whole console window.
    /// </summary>
    public interface IConsoleTakeoverPagePlugin : IConsolePagePlugin
    {
    }

    /// <summary>
    /// A console plugin the console asks before it navigates or closes; it may cancel the operation.
    /// </summary>
    public interface IConsolePluginCanCancel : IConsolePlugin
    {
        /// <summary>
        /// True cancels <paramref name="cancelOperation"/>.
        /// </summary>
        bool ShouldCancelOperation(CancelOperationBase cancelOperation);
    }

    /// <summary>
    /// An operation of the console that plugins may cancel.
    /// </summary>
    public abstract class CancelOperationBase
    {
    }

    /// <summary>
    /// Navigation from the active page plugin to a target page plugin.
    /// </summary>
    public class CancelOperationNavigation : CancelOperationBase
    {
        public CancelOperationNavigation(IConsolePlugin activePlugin, IConsolePlugin targetPlugin)
        {
            ActivePlugin = activePlugin;
            TargetPlugin = targetPlugin;
        }

        public IConsolePlugin ActivePlugin { get; }

        public IConsolePlugin TargetPlugin { get; }
    }

    /// <summary>
    /// The console application closing.
    /// </summary>
    public class CancelOperationApplicationClose : CancelOperationBase
    {
    }

    /// <summary>
    /// Shows page plugins and goes back to the page shown before.
    /// </summary>
    public interface IShowPluginManager
    {
        void ShowPluginById(string pluginId);

        void ShowHomePage();

        /// <summary>
        /// Closes the takeover page shown and returns to the page under it.
        /// </summary>
        void HideTakeoverPlugin();

        void GoBack();
    }

    /// <summary>
    /// Queues pages to show over the home page, the highest priority first.
    /// </summary>
    public interface IHomePagePluginPrioritization
    {
        void Enqueue(PrioritizedShowPlugin plugin, int priority);
    }

    /// <summary>
    /// A page plugin queued to show over the home page.
    /// </summary>
    public class PrioritizedShowPlugin
    {
        public PrioritizedShowPlugin(IConsolePagePlugin plugin, string reason)
        {
            Plugin = plugin;
            Reason = reason;
        }

        public IConsolePagePlugin Plugin { get; }

        public string Reason { get; }
    }

    /// <summary>
    /// The console application: tells when the console has loaded its plugins.
    /// </summary>
    public interface IFormApplication
    {
        event EventHandler PluginsLoadedEvent;

        /// <summary>
        /// The product's registry key (under the current user's and the machine's software keys).
        /// </summary>
        string ProductRegKey { get; }

        /// <summary>
        /// The dispatcher of the application's UI thread.
        /// </summary>
        System.Windows.Threading.Dispatcher Dispatcher { get; }

        /// <summary>
        /// The window shown when the application runs.
        /// </summary>
        System.Windows.Window StartupForm { get; set; }

        /// <summary>
        /// Runs the application until it shuts down.
        /// </summary>
        void Run();

        void Stop();
    }

    /// <summary>
    /// Builds a client's subsystems (tray console, theme, resource manager ...) and its form application.
    /// </summary>
    public interface IFormBuilderBase : IDisposable
    {
        /// <summary>
        /// The subsystem registered under <typeparamref name="T"/>; null when there is none.
        /// </summary>
        T GetSubsystem<T>() where T : class;

        IFormApplication StartFormApplication();
    }
}
