using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core.Common;
using Torritix.D3.WinSvc.Plugins;

namespace Torritix.D3.WinSvc.PluginManager
{
    /// <summary>Runs one task of one MEF-composed D3 plugin now; plugins and tasks are named by their full type names.</summary>
    public interface ILoader
    {
        RulesetResult SyncExecute(string pluginName, string taskName, bool debug);
        RulesetResult SyncExecute(string pluginName, string taskName, PluginContext context, bool debug);
    }
}

namespace Torritix.D3.WinSvc.MetadataManager.Loaders
{
    using Torritix.D3.WinSvc.PluginManager;

    [Export(typeof(ILoader))]
    public class Loader : ILoader
    {
        readonly IEnumerable<Plugin> _plugins;
        readonly ILog _log;

        [ImportingConstructor]
        public Loader([ImportMany] IEnumerable<Plugin> plugins, ILog log)
        {
            _plugins = plugins;
            _log = log;
        }

        public RulesetResult SyncExecute(string pluginName, string taskName, bool debug) => SyncExecute(pluginName, taskName, null, debug);

        public RulesetResult SyncExecute(string pluginName, string taskName, PluginContext context, bool debug)
        {
            var task = _plugins.FirstOrDefault(p => p.Name == pluginName)?.Tasks?.FirstOrDefault(t => t.Name == taskName);
            if (task == null)
            {
                _log?.Error($"Loader - SyncExecute - {pluginName}/{taskName} is not loaded");
                return new RulesetResult { Outcome = RuleOutcomes.RuleFailed };
            }
            if (debug)
                _log?.Debug($"Loader - SyncExecute - {taskName}");
            return task.Execute(context).GetAwaiter().GetResult();
        }
    }
}
