using System.Data;
using Torritix.Client.Framework.Agent;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Exceptions.DataManager;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace TechHub.Service.Tests;

/// <summary>The data store (103) and the secure file store (095), run as the DTP service runs them, in an in-process agent.</summary>
public class DataManagerTests
{
    private static readonly string[] Plugins = ["Torritix.TechHub.DataManager.DataStore.dll", "Torritix.TechHub.DataManager.SecureFileStore.dll"];

    private static async Task<Agent> StartAsync()
    {
        using var started = new ManualResetEventSlim();
        var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP Tests",
            AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = Plugins,
        });
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        var store = agent.PluginManager.FindPluginByType<ISecureFileStorePlugin>();
        for (var i = 0; i < 100 && await ((IInitializationNotificationSupport)store).GetCurrentInitializationStateAsync() != InitializationState.Initialized; i++)
        {
            await Task.Delay(100);
        }

        // The store's start-up cleanup deletes files it has no record of; a file moved in before its
        // record is written would go too, so the tests store after that cleanup.
        await Task.Delay(1000);
        return agent;
    }

    [Fact]
    public async Task DataStoreCreatesWritesReadsUpdatesAndDeletesRecordsAndKeepsThemAfterARestart()
    {
        var ct = CancellationToken.None;
        var (name, version) = ("T" + Guid.NewGuid().ToString("N"), new VersionInfo(0, 0, 0, 1));
        ColumnInfo[] columns = [new ColumnInfo("Serial", typeof(string), ColumnConstraint.NotNull), new ColumnInfo("Amount", typeof(int), ColumnConstraint.None)];
        using (var agent = await StartAsync())
        try
        {
            var ds = agent.PluginManager.FindPluginByType<IDataStorePlugin>();
            async Task<IDbDataParameter> P(string name, object value, DbType type) => await ds.CreateParameterAsync(name, value, type, ct);

            var table = await ds.CreateTableReferenceAsync(name, version, columns, CreationDisposition.CreateNewTableOrFail, ct);
            Assert.Equal(1, await ds.CreateRecordByReferenceAsync(table, [await P("Serial", "a'1", DbType.String), await P("Amount", 1, DbType.Int32)], ct));
            Assert.Equal(1, await ds.CreateRecordByReferenceAsync(table, [await P("Serial", "b", DbType.String), await P("Amount", 2, DbType.Int32)], ct));
            await ds.AddUniqueIndexByReferenceAsync(table, [await P("Serial", null, DbType.String)], false, ct);
            await Assert.ThrowsAnyAsync<Exception>(async () => await ds.CreateRecordByReferenceAsync(table, [await P("Serial", "b", DbType.String)], ct));

            var rows = (await ds.ReadRecordByReferenceAsync(table, [(await P("Serial", "a'1", DbType.String), "=")], null, ct)).Tables[0].Rows;
            Assert.Equal(1L, Assert.Single(rows.Cast<DataRow>())["Amount"]);

            Assert.Equal(1, await ds.UpdateRecordByReferenceAsync(table, await P("Serial", "b", DbType.String), [await P("Amount", 5, DbType.Int32)], ct));
            Assert.Equal(1, await ds.DeleteRecordByReferenceAsync(table, await P("Serial", "a'1", DbType.String), "=", null, null, null, ct));

            var left = (await ds.ReadRecordByReferenceAsync(table, null, null, ct)).Tables[0].Rows.Cast<DataRow>();
            Assert.Equal(("b", 5L), Assert.Single(left.Select(r => ((string)r["Serial"], (long)r["Amount"]))));
        }
        finally
        {
            agent.StopThread();
        }

        using var restarted = await StartAsync();
        try
        {
            var ds = restarted.PluginManager.FindPluginByType<IDataStorePlugin>();
            var table = await ds.CreateTableReferenceAsync(name, version, columns, CreationDisposition.OpenExistingTableOrFail, ct);
            Assert.Equal("b", Assert.Single((await ds.ReadRecordByReferenceAsync(table, null, null, ct)).Tables[0].Rows.Cast<DataRow>())["Serial"]);
        }
        finally
        {
            restarted.StopThread();
        }
    }

    [Fact]
    public async Task TwoTablesEachKeepAUniqueIndexOnTheSameColumn()
    {
        var ct = CancellationToken.None;
        ColumnInfo[] columns = [new ColumnInfo("Serial", typeof(string), ColumnConstraint.None)];
        using var agent = await StartAsync();
        try
        {
            var ds = agent.PluginManager.FindPluginByType<IDataStorePlugin>();
            async Task<IDbDataParameter> P(string name, object value) => await ds.CreateParameterAsync(name, value, DbType.String, ct);
            foreach (var name in new[] { "A" + Guid.NewGuid().ToString("N"), "B" + Guid.NewGuid().ToString("N") })
            {
                var table = await ds.CreateTableReferenceAsync(name, new VersionInfo(0, 0, 0, 1), columns, CreationDisposition.CreateNewTableOrFail, ct);
                await ds.AddIndexByReferenceAsync(table, [await P("Serial", null)], UniqueIndexBehavior.Throw, ct);
                Assert.Equal(1, await ds.CreateRecordByReferenceAsync(table, [await P("Serial", "x")], ct));
                await Assert.ThrowsAnyAsync<Exception>(async () => await ds.CreateRecordByReferenceAsync(table, [await P("Serial", "x")], ct));
            }
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task ATableWithAUniqueAndANotNullUniqueColumnOpensWithTheSameSchema()
    {
        var ct = CancellationToken.None;
        var (name, version) = ("U" + Guid.NewGuid().ToString("N"), new VersionInfo(0, 0, 0, 1));
        ColumnInfo[] columns = [new ColumnInfo("Serial", typeof(string), ColumnConstraint.Unique), new ColumnInfo("Tag", typeof(string), ColumnConstraint.NotNullUnique)];
        using var agent = await StartAsync();
        try
        {
            var ds = agent.PluginManager.FindPluginByType<IDataStorePlugin>();
            await ds.CreateTableReferenceAsync(name, version, columns, CreationDisposition.CreateNewTableOrFail, ct);

            var table = await ds.CreateTableReferenceAsync(name, version, columns, CreationDisposition.OpenExistingTableOrFail, ct);
            Assert.Equal(1, await ds.CreateRecordByReferenceAsync(table, [await ds.CreateParameterAsync("Serial", "a", DbType.String, ct), await ds.CreateParameterAsync("Tag", "t", DbType.String, ct)], ct));
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task ABatchCreateWhoseRecordFailsThrowsAndWritesNone()
    {
        var ct = CancellationToken.None;
        using var agent = await StartAsync();
        try
        {
            var ds = agent.PluginManager.FindPluginByType<IDataStorePlugin>();
            var table = await ds.CreateTableReferenceAsync("C" + Guid.NewGuid().ToString("N"), new VersionInfo(0, 0, 0, 1), [new ColumnInfo("Serial", typeof(string), ColumnConstraint.None)], CreationDisposition.CreateNewTableOrFail, ct);

            await Assert.ThrowsAnyAsync<Exception>(() => ds.CreateMultipleRecordsByReferenceAsync(table,
                [new DbRequestCreateRecord(DbParameterDescriptor.Create("Serial", "x")), new DbRequestCreateRecord(DbParameterDescriptor.Create("Amount", 1))], ct));
            Assert.Empty((await ds.ReadRecordByReferenceAsync(table, null, null, ct)).Tables[0].Rows.Cast<DataRow>());
        }
        finally
        {
            agent.StopThread();
        }
    }

    [Fact]
    public async Task SecureFileStoreKeepsRetrievesAndRemovesFilesAndCleansUpExpiredOnes()
    {
        var ct = CancellationToken.None;
        var (kept, expiring) = (SecureFileId.New(), SecureFileId.New());
        string source = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.txt");
        using (var agent = await StartAsync())
        {
            try
            {
                var store = agent.PluginManager.FindPluginByType<ISecureFileStorePlugin>();
                File.WriteAllText(source, "payload");
                await store.StoreFileAsync(kept, source, TimeSpan.FromDays(1), ct);
                Assert.False(File.Exists(source));
                Assert.True(await store.FileExistsAsync(kept, ct));

                var (copy, name) = await store.RetrieveFileAsync(kept, ClientAppId.New(), ct);
                Assert.Equal(("report.txt", "payload"), (name, File.ReadAllText(copy)));

                await store.RemoveFileAsync(kept, ct);
                Assert.False(await store.FileExistsAsync(kept, ct));
                await Assert.ThrowsAsync<DataStoreException>(() => store.RetrieveFileAsync(kept, ClientAppId.New(), ct));

                File.WriteAllText(source, "short-lived");
                await store.StoreFileAsync(expiring, source, TimeSpan.FromSeconds(11), ct);
                Assert.True(await store.FileExistsAsync(expiring, ct));
                await Task.Delay(11500);
            }
            finally
            {
                agent.StopThread();
            }
        }

        // The cleanup runs when the store starts (then hourly): a restarted service drops the expired file.
        using var restarted = await StartAsync();
        try
        {
            var store = restarted.PluginManager.FindPluginByType<ISecureFileStorePlugin>();
            for (var i = 0; i < 50 && await store.FileExistsAsync(expiring, ct); i++)
            {
                await Task.Delay(100);
            }

            Assert.False(await store.FileExistsAsync(expiring, ct));
        }
        finally
        {
            restarted.StopThread();
        }
    }

    [Fact]
    public async Task TheSameAppRetrievesTheSameSecureFileTwice()
    {
        var ct = CancellationToken.None;
        var (file, app) = (SecureFileId.New(), ClientAppId.New());
        string source = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.txt");
        using var agent = await StartAsync();
        try
        {
            var store = agent.PluginManager.FindPluginByType<ISecureFileStorePlugin>();
            File.WriteAllText(source, "payload");
            await store.StoreFileAsync(file, source, TimeSpan.FromDays(1), ct);

            await store.RetrieveFileAsync(file, app, ct);
            var (copy, _) = await store.RetrieveFileAsync(file, app, ct);
            Assert.Equal("payload", File.ReadAllText(copy));
        }
        finally
        {
            agent.StopThread();
        }
    }
}
