using Torritix.Client.Framework.Agent;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Analytics.Tests;

public class ApplicationAnalyzerTests
{
    [Fact]
    public void ProcessAndCrashSamplesOfAnApplicationMakeItsAnalysis()
    {
        using var agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "Analytics", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = new[] { "Torritix.TechHub.Plugins.ApplicationAnalyzer.dll" }
        });
        using var started = new ManualResetEventSlim();
        agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        agent.StartThread();
        Assert.True(started.Wait(10000));
        IAnalyzer analyzer = agent.PluginManager.FindPluginByType<IAnalyzer>();
        var now = DateTimeOffset.UtcNow;
        SampleData Sample<T>(T data) where T : Google.Protobuf.IMessage<T> => new(new CollectionDatatypeItem<T>(data, ItemId.All, now), RetrievalOptions.Range);
        var process = new ProcessInformation
        {
            ProductName = "Editor", ProductVersion = "1.0", ModulePath = @"C:\editor.exe", ProcessId = 7, ElapsedTimeInSeconds = 120,
            ProcessorTimeInSeconds = 30, SamplingIntervalInSeconds = 60, WorkingSetPrivateInBytes = 100
        };

        var items = analyzer.RunAnalysis(new ApplicationAnalysis().Metadata.DatatypeId, ItemId.All, now.AddDays(-1), now,
            new Dictionary<Type, IEnumerable<SampleData>>
            {
                [typeof(ProcessInformationSet)] = new[] { Sample(new ProcessInformationSet { ProcessInfoSet = { process } }) },
                [typeof(ApplicationCrashEvent)] = new[] { Sample(new ApplicationCrashEvent { FaultingProcessProductName = "Editor", AppVersion = "1.0", FaultingProcessName = @"C:\editor.exe" }) },
            }, default);

        var analysis = ((AnalysisDatatypeItem<ApplicationAnalysis>)items.Single()).Data;
        Assert.Equal(("Editor", 1u, 50f, 100ul, 120f), (analysis.Name, analysis.CrashCount, analysis.CpuUtilizationPercentage, analysis.AverageWorkingSetMemoryInBytes, analysis.RunningTimeInSeconds));
        agent.StopThread();
    }
}
