using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.WinSvc.Plugins;

namespace Torritix.D3.SchedulerBase
{
    /// <summary>
    /// Runs the MEF-composed D3 plugins: registers each in the client database, then runs each task now (when
    /// asked) and every DefaultConfiguration.ExecutingInterval minutes until shutdown.
    /// </summary>
    [Export(typeof(SchedulerBase))]
    public class SchedulerBase
    {
        readonly IEnumerable<Plugin> _plugins;
        readonly ILog _log;
        readonly List<Timer> _timers = new List<Timer>();

        [ImportingConstructor]
        public SchedulerBase([ImportMany] IEnumerable<Plugin> plugins, ILog log)
        {
            _plugins = plugins;
            _log = log;
        }

        public async Task Start(bool runNow)
        {
            foreach (var plugin in _plugins)
            {
                await plugin.Register().ConfigureAwait(false);
                foreach (var task in plugin.Tasks ?? Enumerable.Empty<PluginTask>())
                {
                    if (runNow)
                        await RunAsync(task).ConfigureAwait(false);
                    var interval = TimeSpan.FromMinutes(task.DefaultConfiguration?.ExecutingInterval ?? 0);
                    if (interval > TimeSpan.Zero)
                        _timers.Add(new Timer(_ => RunAsync(task).GetAwaiter().GetResult(), null, interval, interval));
                }
            }
        }

        async Task RunAsync(PluginTask task)
        {
            try
            {
                await task.Execute().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"SchedulerBase - RunAsync - {task.Name} failed");
            }
        }

        public void OnShutdown()
        {
            _timers.ForEach(t => t.Dispose());
            _timers.Clear();
            foreach (var plugin in _plugins)
                plugin.Stop().GetAwaiter().GetResult();
        }
    }
}
