using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Torritix.D3.Repository;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Models;
using Torritix.Client.Framework.Common;

namespace Torritix.D3.WinSvc.Plugins
{
    /// <summary>
    /// a plugin has tasks which are defined here.
    /// the functionality of a plugin is implemented via concrete plugintask classes which define the bahavior of 
    /// a plugin task (when to execute, when to stop executing)
    /// </summary>
    public abstract class PluginTask : MarshalByRefObject
    {
        // defines the plugin task name
        public virtual string Name { get; }
        [Import(AllowRecomposition = true)]
        protected IClientDataRepository Repository { get; set; }
        [Import(AllowRecomposition = true)]
        protected ILog Log { get; set; }

        // defines whether or not this task can execute if messages that block execution exist in THE REPOSITORY. 
        public virtual bool CanExecuteIfBlockingMessagesExist { get; set; }
        // defines whether the task has an UI element or not
        public virtual bool IsUiTask { get; set; }

        public virtual PluginTaskConfiguration DefaultConfiguration { get; set; } = new PluginTaskConfiguration();

        protected PluginTask(IClientDataRepository repository, ILog log)
        {
           
            Repository = repository;
            Log = log;
            Name = GetType().FullName;
        }

        /// <summary>
        /// runs a set of qualifying rules that deemine if the task should run or not. These are job/task specific. 
        /// If this return false in a plugintask derived object, task will not run
        /// </summary>
        public virtual async Task<RuleOutcomes> ShouldRun()
        {
            return RuleOutcomes.RuleSucceeded;
        }

        /// <summary>
        /// the derived tasks should implement the ExecutetTask piece that defines the behavior of the plugin task.
        /// it uses the db and parameters of the task 
        /// </summary>
        protected abstract Task<RulesetResult> ExecuteTask(PluginContext context = null);

        public async Task<RulesetResult> Execute(PluginContext taskContext = null)
        {

            RulesetResult result = new RulesetResult();
            // check if plugin-task qualifies to run
            RuleOutcomes runOutcome = await ShouldRun().ConfigureAwait(false);
            if (runOutcome == RuleOutcomes.RuleSucceeded)
            {
                // set the last run of the plugin-task to UtcNow
                var task = (await Repository.SelectAsync<Core.Models.PluginTask>().ConfigureAwait(false)).First(pt => pt.Name == Name);
                // LastRunTime is saved before the task body runs, so a run that fails still counts
                // as a run.
                task.LastRunTime = DateTime.UtcNow;

                await EntityUpdateHelper.UpdatePluginTaskEntityAsync(Repository, task).ConfigureAwait(false);

                // execute the actual plugin-task - base behavior
                var execResult = new RulesetResult();
                // Failures are logged and stored as a PLUG-100 Job error and are not rethrown; the
                // caller then gets an empty RulesetResult.
                try
                {
                    execResult = await ExecuteTask(taskContext).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                   
                    Log?.Error(e, $"PluginTask - Execute - JobSchedulerError {e.Message} ErrCode: PLUG-100");
                    // When Repository is null, the ?. gives a null task, and awaiting it throws
                    // NullReferenceException inside this catch.
                    await Repository?.InsertAsync(new Core.Models.Error
                    {
                        Type = ErrorType.Job,
                        Severity = ErrorSeverity.Error,
                        Source = e.Source,
                        Code = "PLUG-100",
                        Description = e.Message,
                        Exception = e.ToString()
                    });
                }
                return execResult;
            }
            // When ShouldRun does not succeed, the task body never runs and the result carries
            // only that outcome.
            result.Outcome = runOutcome;
            return await Task.FromResult(result).ConfigureAwait(false);
        }
    }
}
