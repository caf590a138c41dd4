namespace BELVEDOR.ThickClient.CorePlugins;

using System;
using System.Threading.Tasks;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

using BELVEDOR.ThickClient.Interfaces;

/// <summary>
/// Plugin which serves as a base class for the SystemOverview of the application.
/// </summary>
[Plugin(
        PluginId,
        PluginName,
        Version = PluginVersion,
        Category = Category.ManagedBehaviour)]
[Descriptor(Description = PluginDescription)]
[Publisher(Name = PublisherCompany, Support = PublisherSupport)]
public class SystemOverviewPlugin
        : BaseCollectorPlugin, ISystemOverviewPlugin, IThickClientPlugin
{
    private const string PluginId = "{ec21749c-7318-4909-a56f-3d50dbee6f35}";
    private const string PluginName = "SystemOverviewPlugin";
    private const string PluginVersion = "1.0";
    private const string PluginNotRunningMessage =
            "SystemOverviewPlugin is not in Running Condition";
    private const string PublisherCompany = "Torritix Inc";
    private const string PublisherSupport = "Contact DCF Team.";
    private const string PluginDescription = "SystemOverview Plugin";

    private readonly IPluginManager _pluginManager;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly Torritix.Client.Framework.Common.ILog _log;

    /// <summary>
    /// Initializes a new instance of the SystemOverview plugin class.
    /// </summary>
    /// <param name="pluginManager">Instance of the Framework's plugin manager.</param>
    /// <param name="logFactory">Instance of the Framework's ILogFactory to create logger for this plugin</param>
    /// <param name="dispatcherWrapper">Wrapper class instance for working with a dispatcher object.</param>
    public SystemOverviewPlugin(
            IPluginManager pluginManager,
            ILogFactory logFactory,
            IDispatcherWrapper dispatcherWrapper)
            : this(
                    pluginManager,
                    logFactory.CreateLogger(PluginName, typeof(SystemOverviewPlugin)),
                    dispatcherWrapper)
    {
    }

    /// <summary>
    /// Initializes a new instance of the SystemOverview plugin class.
    /// </summary>
    /// <param name="pluginManager">Instance of the Framework's plugin manager.</param>
    /// <param name="log">Framework Log object to easily utilize logging.</param>
    /// <param name="dispatcherWrapper">Wrapper class instance for working with a dispatcher object.</param>
    private SystemOverviewPlugin(
            IPluginManager pluginManager,
            Torritix.Client.Framework.Common.ILog log,
            IDispatcherWrapper dispatcherWrapper)
            : base(
                    pluginManager,
                    log)
    {
        // DO NOT PERFORM LONG RUNNING OPERATIONS HERE.  This method runs in conjunction with
        // other plugins on the UI thread.

        this._pluginManager = pluginManager;
        this._log = log;
        this._dispatcherWrapper = dispatcherWrapper;
    }


    /// <inheritdoc />
    /// <summary>
    /// Gets a flag indicating if the content of the SystemOverview Plugin was set.
    /// </summary>
    public bool AlreadySet { get; private set; }

    /// <inheritdoc />
    /// <summary>
    /// Async method to set Content of SystemOverview plugin.
    /// </summary>
    /// <param name="systemOverviewModel">SystemOverview model.</param>
    /// <returns>task object.</returns>
    public async Task<bool> SetAsync(
            SystemOverviewModel systemOverviewModel)
    {
        // Content can be set only once. Later calls return false without touching any coordinator.
        if (AlreadySet)
        {
            this._log.Info($"SystemOverviewPlugin content is already set, SystemOverviewPlugin");
            return false;
        }

        // The condition is read fresh on every call rather than cached, unlike in the suggestion
        // and tile plugins.
        var currentPluginCondition = await CurrentConditionAsync();
        if (currentPluginCondition is not PluginRunningCondition)
        {
            // Throwing as this is not supposed to happen
            _log.Info(
                    "SystemOverviewPlugin plugin is not in PluginRunningCondition");
            // A call made before the plugin is running throws rather than returning false.
            throw new InvalidOperationException(PluginNotRunningMessage);
        }
        _log.Info(
                "SystemOverviewPlugin plugin is in PluginRunningCondition");

        // The owner id is this plugin's own id. It is what coordinators use to decide whether to
        // accept the content.
        Guid pluginGuid = new Guid(PluginId);
        var plugins =
                _pluginManager.FindPluginsByType<
                        ILayoutCoordinator<ILayoutCoordinatorContent>>(PluginResolution.OnlyStarted);
        foreach (var plugin in plugins)
        {
            if (!(await plugin.WillAcceptContentAsync(pluginGuid)))
            {
                continue;
            }

            // The model's Content element is handed over as it is, and this plugin creates no view
            // of its own.
            var systemOverViewContent = new LayoutCoordinatorContent(
                    systemOverviewModel.Content,
                    pluginGuid);
            await this._dispatcherWrapper.InvokeAsync(() =>
            {
                plugin.AddContentAsync(systemOverViewContent);
            });
            _log.Info("SystemOverviewPlugin Content added to Layout Coordinator");
            // The flag is set only after a coordinator accepts. If none accept, the method returns
            // false and a later call can try again.
            AlreadySet = true;
            break;
        }
        return AlreadySet;
    }
}
