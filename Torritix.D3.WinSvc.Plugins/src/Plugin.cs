/*
 * Base class for a loadable plugin that keeps its own record, and one record per task, in the
 * client data repository. The constructor takes the repository and logger, which MEF imports may
 * later replace, and reads the plugin's name and file version. Register asks
 * OnBeforeRegisterPlugin whether to proceed, then either inserts a new record or updates the
 * existing one with the same name, reusing stored ids and deleting tasks the plugin no longer
 * supplies. Enable and Disable find a record by name and change its PluginState. Each public
 * operation is wrapped in virtual before and after hooks that derived plugins override.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.D3.Core;
using Torritix.D3.Repository;

namespace Torritix.D3.WinSvc.Plugins
{
    /// <summary>
    /// a plugin is a single dll that contains multiple PluginTasks 
    /// </summary>
    public abstract class Plugin : MarshalByRefObject
    {
        #region plugin attributes

        /// <summary>
        /// AllowRecomposition lets the container swap the repository after construction; every
        /// database call in this class goes through it, so a null repository makes Enable, Disable
        /// and Register throw.
        /// </summary>
        [Import(AllowRecomposition = true)] public IClientDataRepository Repository { get; set; }

        /// <summary>
        /// Every use of Log is null-conditional, so without a logger the debug messages are simply
        /// dropped.
        /// </summary>
        [Import(AllowRecomposition = true)] public ILog Log { get; set; }

        /// <summary>
        /// A null Tasks is treated as no tasks by the template helpers and by both registration
        /// paths.
        /// </summary>
        public virtual IEnumerable<PluginTask> Tasks { get; set; }
        public virtual string Name { get; }
        public virtual string Version { get; }
        public virtual int MajorVersion { get; }
        public virtual int MinorVersion { get; }
        /// <summary>
        /// The constructor never assigns BuildVersion, so it stays 0 in the stored record unless a
        /// derived class overrides it.
        /// </summary>
        public virtual int BuildVersion { get; }
        public virtual string Icon { get; set; }
        public virtual string DisplayName { get; set; }
        public virtual string Description { get; set; }
        public virtual bool CanBeDisabled { get; set; }

        public virtual bool HasUi { get; set; }

        #endregion

        /// <summary>
        /// a plugin can use just the client data repostory to access configuration data
        /// </summary>
        protected Plugin(IClientDataRepository repository, ILog log)
        {
            Repository = repository;
            Log = log;

            // This is the assembly whose code called this constructor, which for a derived plugin
            // is the code that calls base(...), so the version normally describes the plugin's own
            // dll.
            Assembly assembly = Assembly.GetCallingAssembly();
            FileVersionInfo fileInfo;
            try
            {
                fileInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            }
            catch (NotSupportedException)
            {
                // On NotSupportedException the version is read from the assembly holding this base
                // class instead, so the stored version then describes that dll rather than the
                // plugin.
                assembly = Assembly.GetExecutingAssembly();
                fileInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            }

            // by default the Plugin name and version will be set
            Name = GetType().FullName.Trim();
            // OnBeforeRegisterPlugin compares this trimmed file version string with the stored one
            // to decide whether registration is needed at all.
            Version = fileInfo.FileVersion.Trim();

            MajorVersion = fileInfo.FileMajorPart;
            MinorVersion = fileInfo.FileMinorPart;
        }

        /// <summary>
        /// Disable the plugin and set a new Disabled state in the database that will persist disabled state between service starts
        /// </summary>
        public async Task Disable(string name)
        {
            // The before hook runs ahead of the lookup, so it still runs when no record matches
            // and the method returns early; the after hook runs only once the update has
            // completed.
            OnBeforeDisablePlugin();

            // The record is found by the name argument, not by this plugin's Name, using a
            // case-insensitive match; FirstOrDefault takes the first of any duplicates.
            var dbPlugin = (await Repository.WhereAsync<Core.Models.Plugin>(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ConfigureAwait(false)).FirstOrDefault();
            if (dbPlugin == null)
            {
                Log?.Debug($"Plugin - Disable - Plugin {name} does not exist, can't disable");
                return;
            }
            dbPlugin.PluginState = PluginState.Disabled;

            // Changing PluginState on the loaded entity persists nothing until this update runs.
            await EntityUpdateHelper.UpdatePluginEntityAsync(Repository, dbPlugin).ConfigureAwait(false);

            OnAfterDisablePlugin();
        }
        protected virtual void OnBeforeDisablePlugin()
        {
        }

        protected virtual void OnAfterDisablePlugin()
        {
        }

        /// <summary>
        /// Enable the plugin and set a new enabled state in the database that will persist enabled state between service starts
        /// </summary>
        public async Task Enable(string name)
        {
            // Same order as Disable: this hook always runs, but the after hook runs only when a
            // record was found and updated.
            OnBeforeEnablePlugin();

            var dbPlugin = (await Repository.WhereAsync<Core.Models.Plugin>(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ConfigureAwait(false)).FirstOrDefault();
            if (dbPlugin == null)
            {
                Log?.Debug($"Plugin - Enable - Plugin {name} does not exist, can't enable");
                return;
            }
            dbPlugin.PluginState = PluginState.Enabled;

            await EntityUpdateHelper.UpdatePluginEntityAsync(Repository, dbPlugin).ConfigureAwait(false);

            OnAfterEnablePlugin();
        }
        protected virtual void OnBeforeEnablePlugin()
        {
        }

        protected virtual void OnAfterEnablePlugin()
        {
        }

        /// <summary>
        /// registers or updates the plugin in the database via the repository
        /// </summary>
        public async Task<bool> Register()
        {
            // A false result from the hook returns false without touching the database; the
            // default hook does this when the same name and version are already stored.
            if (await OnBeforeRegisterPlugin().ConfigureAwait(false) == false)
                return false;

            // All plugin records are loaded and filtered in memory, and SingleOrDefault throws if
            // two records share this name ignoring case.
            var dbPlugin = (await Repository.SelectAsync<Core.Models.Plugin>().ConfigureAwait(false)).SingleOrDefault(p => p.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));
            var supportedMessageTemplates = GetSupportedMessageTemplates();
            var supportedUiTemplates = GetSupportedUiTemplate();
            // A record with the same name takes the update path whatever its version; only an
            // unknown name inserts a new record.
            if (dbPlugin != null)
                await RegisterNewPluginVersion(dbPlugin).ConfigureAwait(false);
            else
                await RegisterNewPlugin().ConfigureAwait(false);

            OnAfterRegisterPlugin();

            return true;
        }


        protected virtual async Task<bool> OnBeforeRegisterPlugin()
        {
            var dbPlugin = (await Repository.SelectAsync<Core.Models.Plugin>().ConfigureAwait(false)).SingleOrDefault(p => (p.Name.Equals(Name, StringComparison.OrdinalIgnoreCase) && p.Version.Equals(Version, StringComparison.OrdinalIgnoreCase)));
            if (dbPlugin != null)
                return false;

            return true;
        }

        protected virtual void OnAfterRegisterPlugin()
        {
        }

        /// <summary>
        /// Stop the plugin. Any after stop stuff goes in the appropriate override
        /// </summary>
        public async Task Stop()
        {
            // Stop does nothing but run the two hooks, so shutdown work belongs in the derived
            // overrides.
            OnBeforeStopPlugin();

            OnAfterStopPlugin();
        }

        protected virtual void OnBeforeStopPlugin()
        {
        }

        protected virtual void OnAfterStopPlugin()
        {
        }

        /// <summary>
        /// Builds a comma-separated list of the message template values from the tasks' default
        /// configurations, cast to int.
        /// </summary>
        private string GetSupportedMessageTemplates()
        {
            var messageTemplate = string.Empty;
            var messageTemplateList = new List<int>();

            Tasks?.ToList()
                .ForEach(t =>
            {
                // Tasks without a default configuration or a message template are skipped; with no
                // tasks the result is an empty string.
                if (t.DefaultConfiguration?.MessageTemplate != null) messageTemplateList.Add((int)t.DefaultConfiguration.MessageTemplate);
            });

            // Distinct keeps the first occurrence of each value, so templates 3, 1, 3 produce
            // "3,1".
            messageTemplate += string.Join(",", messageTemplateList.Distinct().ToList());

            return messageTemplate;
        }

        private string GetSupportedUiTemplate()
        {
            var uiTemplateList = new List<int>();

            Tasks?.ToList()
                .ForEach(t =>
                {
                    if (t.DefaultConfiguration?.UiTemplate != null) uiTemplateList.Add((int)t.DefaultConfiguration.UiTemplate);
                });



            // Same rule as the message templates: UI templates 2, 2, 5 produce "2,5".
            return string.Join(",", uiTemplateList.Distinct().ToList());
        }

        private async Task RegisterNewPlugin()
        {
            var tasks = new List<Core.Models.PluginTask>();
            var supportedMessageTemplates = GetSupportedMessageTemplates();
            var supportedUiTemplates = GetSupportedUiTemplate();

            // Each task record's Configuration is the task's DefaultConfiguration object itself,
            // so setting CreateDate below also changes the live task's default configuration.
            Tasks?.ToList()
                .ForEach(t =>
                {
                    var task = new Core.Models.PluginTask
                    {
                        Name = t.Name,
                        CreateDate = DateTime.UtcNow,
                        IsUiTask = t.IsUiTask,
                        Configuration = t.DefaultConfiguration,
                        State = PluginTaskState.Enabled
                    };
                    if (task.Configuration != null) task.Configuration.CreateDate = DateTime.UtcNow;

                    tasks.Add(task);
                });

            // CreateDate, UpdateDate and InstallDate each read the clock separately, so they can
            // differ by a few ticks.
            var plugin = new Core.Models.Plugin
            {
                Name = Name,
                Version = Version,
                MajorVersion = MajorVersion,
                MinorVersion = MinorVersion,
                BuildVersion = BuildVersion,
                Tasks = tasks,
                CreateDate = DateTime.UtcNow,
                UpdateDate = DateTime.UtcNow,
                CanBeDisabled = CanBeDisabled,
                InstallDate = DateTime.UtcNow,
                SupportedTemplates = supportedMessageTemplates,
                DisplayName = DisplayName,
                Description = Description,
                Icon = Icon,
                UiTemplate = supportedUiTemplates
            };

            await Repository.InsertAsync(plugin).ConfigureAwait(false);
        }

        /// <summary>
        /// Rebuilds the task list for an already stored plugin, copying stored ids onto matching
        /// tasks, configurations and metadata so the update changes existing rows instead of adding
        /// duplicates.
        /// </summary>
        private async Task RegisterNewPluginVersion(Core.Models.Plugin existingPlugin)
        {
            var supportedMessageTemplates = GetSupportedMessageTemplates();
            var supportedUITemplates = GetSupportedUiTemplate();

            List<Core.Models.PluginTask> tasks = new List<Core.Models.PluginTask>();
            // build tasks by hand
            foreach (var t in Tasks ?? Enumerable.Empty<PluginTask>())
            {
                // get the existing task for registered plugin
                var existingTask = (await Repository.WhereAsync<Core.Models.PluginTask>(pt =>
                    pt.PluginTaskRefId == existingPlugin.Id && pt.Name.Equals(t.Name, StringComparison.OrdinalIgnoreCase)).ConfigureAwait(false)).SingleOrDefault();
                // New tasks start Enabled, but a matching stored task's State overwrites that
                // below, so a task disabled before an upgrade stays disabled.
                var task = new Core.Models.PluginTask
                {
                    Name = t.Name,
                    CreateDate = DateTime.UtcNow,
                    PluginTaskRefId = existingPlugin.Id,
                    IsUiTask = t.IsUiTask,
                    Configuration = t.DefaultConfiguration,
                    State = PluginTaskState.Enabled
                };
                if (existingTask != null)
                {
                    // Copying the stored Id, ConfigurationId, LastRunTime and parent id ties the
                    // rebuilt task to its existing row and keeps its run history.
                    task.Id = existingTask.Id;
                    task.ConfigurationId = existingTask.ConfigurationId;
                    task.LastRunTime = existingTask.LastRunTime;
                    task.PluginTaskRefId = existingTask.PluginTaskRefId;
                    task.State = existingTask.State;

                    // see if a configuration already exists
                    var existingConfiguration =
                        (await Repository.WhereAsync<Core.Models.PluginTaskConfiguration>(ptc =>
                            ptc.Id == existingTask.ConfigurationId).ConfigureAwait(false)).SingleOrDefault();
                    if (existingConfiguration != null)
                    {
                        // task.Configuration is the same object as DefaultConfiguration, so a
                        // null default configuration leaves nothing to update.
                        if (task.Configuration != null) task.Configuration.Id = existingConfiguration.Id;
                        // Metadata ids are taken only when the stored configuration exists;
                        // entries without a stored match keep whatever Id they already have.
                        if (t.DefaultConfiguration?.PluginTaskConfigurationMetadata != null)
                        {
                            var existingConfigMetadata = (await Repository
                                .WhereAsync<Core.Models.NeonField>(nf =>
                                    nf.PluginTaskConfigurationId == existingConfiguration.Id)
                                .ConfigureAwait(false)).ToList();
                            foreach (var configMetadata in t.DefaultConfiguration
                                .PluginTaskConfigurationMetadata)
                            {
                                // Metadata is matched by exact, case-sensitive name, unlike tasks,
                                // which are matched ignoring case.
                                var existingNeonFields = existingConfigMetadata.Where(nf => nf.Name == configMetadata.Name).FirstOrDefault();
                                if (existingNeonFields != null)
                                {
                                    configMetadata.Id = existingNeonFields.Id;
                                }
                            }
                        }
                    }
                }
                tasks.Add(task);
            }

            // Despite its name this holds the stored task rows of this plugin, not plugin rows.
            var plugins = await Repository.WhereAsync<Core.Models.PluginTask>(pt =>
                pt.PluginTaskRefId == existingPlugin.Id).ConfigureAwait(false);

            // delete the registered tasks that the plugin no longer provides
            foreach (var item in plugins)
            {
                // A stored task is removed when no rebuilt task has its name ignoring case; its
                // NeonField rows are deleted first, then its configuration, then the task itself.
                if (tasks
                        .Where(t => t.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault() == null)
                {
                    var configToDelete = (await Repository.WhereAsync<Core.Models.PluginTaskConfiguration>(ptc =>
                        ptc.Id == item.ConfigurationId).ConfigureAwait(false)).SingleOrDefault();
                    if (configToDelete != null)
                    {
                        var configMetaDataToDelete = await Repository
                            .WhereAsync<Core.Models.NeonField>(nf =>
                                nf.PluginTaskConfigurationId == configToDelete.Id)
                            .ConfigureAwait(false);
                        foreach (var configMetaData in configMetaDataToDelete)
                        {
                            Repository.Delete(configMetaData);
                        }

                        Repository.Delete(configToDelete);
                    }

                    Repository.Delete(item);
                }
            }


            // The record takes the current version fields, and IsDeleted is cleared so a
            // soft-deleted plugin becomes active again.
            existingPlugin.Version = Version;
            existingPlugin.MajorVersion = MajorVersion;
            existingPlugin.MinorVersion = MinorVersion;
            existingPlugin.BuildVersion = BuildVersion;
            // The rebuilt list replaces the stored tasks; the ids copied above are what link its
            // entries to existing rows.
            existingPlugin.Tasks = tasks;

            existingPlugin.UpdateDate = DateTime.UtcNow;
            existingPlugin.CanBeDisabled = CanBeDisabled;
            existingPlugin.IsDeleted = false;
            existingPlugin.SupportedTemplates = supportedMessageTemplates;
            existingPlugin.DisplayName = DisplayName;
            existingPlugin.Description = Description;
            existingPlugin.Icon = Icon;
            existingPlugin.UiTemplate = supportedUITemplates;

            // Until this update runs, none of the changes made to existingPlugin above are
            // persisted.
            await EntityUpdateHelper.UpdatePluginEntityAsync(Repository, existingPlugin).ConfigureAwait(false);
        }
    }
}
