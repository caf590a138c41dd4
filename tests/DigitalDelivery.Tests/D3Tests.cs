using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GuidanceService;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Torritix.D3.Core;
using Torritix.D3.Core.Common;
using Torritix.D3.Core.Models;
using Torritix.D3.Repository;
using Torritix.D3.SchedulerBase;
using Torritix.D3.WinSvc.Plugins.NotificationPlugin;
using Torritix.D3.WinSvc.Plugins.SAPlugin;
using Xunit;

namespace DigitalDelivery.Tests
{
    public class D3Tests
    {
        [Fact]
        public async Task CascadeUpdateWritesThePluginGraph()
        {
            var repository = new D3Host().Repository;
            var plugin = new Plugin { Name = "P", Tasks = new List<PluginTask> { new PluginTask { Name = "T", Configuration = new PluginTaskConfiguration { PluginTaskConfigurationMetadata = new List<NeonField> { new NeonField { Name = "F", Value = "1" } } } } } };
            await repository.InsertAsync(plugin);
            var stored = repository.WhereIncludes<Plugin>(p => p.Name == "P", p => p.Tasks).Single();
            stored.Tasks[0].Configuration = repository.GetById<PluginTaskConfiguration>(stored.Tasks[0].ConfigurationId.Value);
            stored.Tasks[0].Configuration.PluginTaskConfigurationMetadata = plugin.Tasks[0].Configuration.PluginTaskConfigurationMetadata;
            stored.Tasks[0].Configuration.PluginTaskConfigurationMetadata[0].Value = "2";
            stored.Tasks[0].LastRunTime = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            stored.PluginState = PluginState.Disabled;

            await EntityUpdateHelper.UpdatePluginEntityAsync(repository, stored);

            Assert.Equal(PluginState.Disabled, repository.Select<Plugin>().Single().PluginState);
            Assert.Equal(2026, repository.Select<PluginTask>().Single().LastRunTime.Value.Year);
            Assert.Equal("2", repository.Select<NeonField>().Single().Value);
        }

        [Fact]
        public async Task SchedulerRegistersSAPluginAndPollsGuidanceIntoTheDatabase()
        {
            Environment.SetEnvironmentVariable("Debug_UseSWAServerEnv", "LocalMock");
            var data = JObject.Parse("{'TAG0001':[{'name':'App One','header':'Get it','goToUrl':'https://app.example/','stepGroups':[{'title':'Steps','steps':['one','two']}]}]}");
            using var server = new GuidanceServer(4010, data);
            server.Start();
            var host = new D3Host();
            var scheduler = host.Container.GetExportedValue<SchedulerBase>();

            await scheduler.Start(true);
            scheduler.OnShutdown();

            Assert.Contains(host.Repository.Select<Plugin>(), p => p.Name == typeof(SAPlugin).FullName);
            Assert.Equal("App One", host.Repository.Select<ClientApplication>().Single().Name);
            Assert.Equal(2, host.Repository.Select<ClientApplicationGuidanceStep>().Count());
            Assert.Single(host.Repository.Select<Notification>());
            Assert.Equal(1, host.Registry.GetSetting(RegistrySettings.SWAGuidanceCheckComplete, 0));
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public async Task SATaskSkipsPollingOfflineOrMetered(bool online, bool metered)
        {
            var host = new D3Host();
            host.Network.Online = online;
            host.Network.Metered = metered;
            var plugin = host.Plugin<SAPlugin>();
            await plugin.Register();

            await plugin.Tasks.Single().Execute();

            Assert.Empty(host.Repository.Select<ClientApplication>());
            Assert.False(host.Registry.Values.ContainsKey(RegistrySettings.SWAGuidanceCheckComplete));
        }

        [Fact]
        public async Task SATaskShouldRunFollowsItsWindowRules()
        {
            var host = new D3Host();
            Assert.Equal(RuleOutcomes.Passed, await host.Plugin<SAPlugin>().Tasks.Single().ShouldRun());

            host = new D3Host();
            host.Registry.OobeDate = DateTime.UtcNow.AddDays(-15);
            var task = host.Plugin<SAPlugin>().Tasks.Single();
            Assert.Equal(RuleOutcomes.Failed, await task.ShouldRun());

            host.Registry.SaveSetting(RegistrySettings.SWAForceEntitlementCheck, 1);
            Assert.Equal(RuleOutcomes.Passed, await task.ShouldRun());

            host.Registry.Values.Clear();
            host.Registry.SaveSetting(RegistrySettings.SWAGuidanceCheckComplete, 1);
            Assert.Equal(RuleOutcomes.Failed, await task.ShouldRun());
        }

        [Fact]
        public async Task NotificationTaskArchivesDisplayedNotifications()
        {
            var host = new D3Host();
            await host.Repository.InsertAsync(new Notification { Title = "shown", DisplayedOn = DateTime.UtcNow });
            await host.Repository.InsertAsync(new Notification { Title = "waiting" });
            var plugin = host.Plugin<NotificationPlugin>();
            await plugin.Register();

            await plugin.Tasks.Single().Execute();

            var notifications = host.Repository.Select<Notification>().ToList();
            Assert.True(notifications.Single(n => n.Title == "shown").IsDeleted);
            Assert.False(notifications.Single(n => n.Title == "waiting").IsDeleted);
        }

        [Fact]
        public async Task NotificationTaskKeepsTheDeleteDateOfArchivedNotifications()
        {
            var host = new D3Host();
            var archived = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            await host.Repository.InsertAsync(new Notification { Title = "archived", DisplayedOn = archived, IsDeleted = true, DeleteDate = archived });
            var plugin = host.Plugin<NotificationPlugin>();
            await plugin.Register();

            await plugin.Tasks.Single().Execute();

            Assert.Equal(archived, host.Repository.Select<Notification>().Single().DeleteDate);
        }

        [Fact]
        public async Task NotificationTaskReportsFailWhenTheArchiveRunFails()
        {
            var host = new D3Host();
            var plugin = host.Plugin<NotificationPlugin>();
            await plugin.Register();
            using (var connection = new SqliteConnection($"Data Source={host.Repository.DbName}"))
            using (var drop = connection.CreateCommand())
            {
                connection.Open();
                drop.CommandText = "DROP TABLE \"Notification\"";
                drop.ExecuteNonQuery();
            }

            var result = await plugin.Tasks.Single().Execute();

            Assert.Equal(RuleOutcomes.Fail, result.Outcome);
        }
    }
}
