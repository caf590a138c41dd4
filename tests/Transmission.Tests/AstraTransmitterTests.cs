using System.Net;
using System.Security.Cryptography;
using AstraServer;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Plugin.DeviceManager;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.TransmissionDatatypes;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Transmission.Tests;

/// <summary>
/// The Astra transmitter, run by the agent beside the device manager stand-in, sends to the Astra server stand-in.
/// One agent for all tests: the transmitter's helpers keep the device manager they find for the process.
/// </summary>
public sealed class AstraTransmitterFixture : IDisposable
{
    public readonly AstraServerStandIn Server = TransmissionChainTests.Server;
    private readonly Agent _agent;
    public readonly ITransmitter Transmitter;

    public AstraTransmitterFixture()
    {
        Environment.SetEnvironmentVariable(AstraServerConfigPlugin.Setting, Server.BaseUri.ToString());
        _agent = new Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
        {
            ProductName = "DTP", AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
            PluginWildcards = new[] { "Torritix.TechHub.Plugins.AstraTransmitter.dll", "Torritix.Client.Framework.Plugin.DeviceManager.dll" }
        });
        // The device registered with this server before, so the first token comes without the registration delay.
        AgentInstance.Current = _agent;
        new PersistentStore(DtpLog.Create("Test")).SetValue("DeviceRegistrationServer", Server.BaseUri.ToString());
        using var started = new ManualResetEventSlim();
        _agent.PluginManager.PluginsStarted += (_, _) => started.Set();
        _agent.StartThread();
        Assert.True(started.Wait(10000));
        Transmitter = _agent.PluginManager.FindPluginByType<ITransmitter>();
        var osInfo = new OperatingSystemInfo { OobeDate = Timestamp.FromDateTime(DateTime.UtcNow), Version = "10.0", OSLanguage = "en-US" };
        Transmitter.Initialize(new SystemEnvelope(new SystemInformation { Name = "Laptop", ServiceTag = "TAG0001" }, osInfo), new Network());
    }

    public void Dispose()
    {
        _agent.StopThread();
    }

    /// <summary>The network settings the transmission manager hands its transmitters: all traffic, no proxy.</summary>
    private sealed class Network : NetworkSettings
    {
        public override NetworkTrafficRules AllowedNetworkTraffic => NetworkTrafficRules.All;

        public override IWebProxy WebProxy => null;
    }
}

public sealed class AstraTransmitterTests(AstraTransmitterFixture fixture) : IClassFixture<AstraTransmitterFixture>
{
    private readonly AstraServerStandIn _server = fixture.Server;
    private readonly ITransmitter _transmitter = fixture.Transmitter;

    [Fact]
    public async Task ADataUnitReachesTheServersEventIntake()
    {
        var info = new SystemInformation { Name = "Laptop" };
        var unit = new PayloadUnit(info.Metadata.DatatypeId, new[] { new CollectionDatatypeItem<SystemInformation>(info, ItemId.All, DateTimeOffset.UtcNow) });

        var result = await _transmitter.TransmitDataAsync(DataUnit(unit, null), default);

        Assert.IsType<TransmissionAction.Success>(result);
        Assert.Contains(_server.Events, e => e.Contains("TAG0001") && e.Contains(unit.DatatypeId.Value.ToString()));
    }

    [Fact]
    public async Task AFileReachesTheServersBlobIntakeWithItsMetadata()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "trace.log");
        await File.WriteAllTextAsync(path, "line 1\nline 2\n");
        var upload = new FileUpload
        {
            Value = "trace", FileType = "LOG", CompressionType = "GZIP", UFileSize = new FileInfo(path).Length, FileSizeInBytes = new FileInfo(path).Length,
            Checksum = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))).ToLowerInvariant()
        };
        var item = new CollectionDatatypeItem { SerializedBlob = upload.ToByteArray(), ItemId = FileUpload.ItemId, CollectionId = FileUpload.CollectionId, Timestamp = DateTimeOffset.UtcNow };
        var unit = new PayloadUnit(upload.Metadata.DatatypeId, new[] { item });

        var result = await _transmitter.TransmitDataAsync(DataUnit(unit, new Dictionary<string, string> { ["cachedfile_path_1"] = path }), default);

        Assert.IsType<TransmissionAction.Success>(result);
        Assert.Equal("line 1\nline 2\n", System.Text.Encoding.UTF8.GetString(_server.Blobs["trace.log"]));
        Assert.Contains(_server.Events, e => e.Contains(upload.Checksum));
    }

    [Fact]
    public async Task AFilesMetadataGivesTheFilesByteSizeNotItsPathLength()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "size.log");
        await File.WriteAllTextAsync(path, "0123456789");
        var upload = new FileUpload
        {
            Value = "size", FileType = "LOG", CompressionType = "GZIP", UFileSize = 10, FileSizeInBytes = 10,
            Checksum = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))).ToLowerInvariant()
        };
        var item = new CollectionDatatypeItem { SerializedBlob = upload.ToByteArray(), ItemId = FileUpload.ItemId, CollectionId = FileUpload.CollectionId, Timestamp = DateTimeOffset.UtcNow };

        await _transmitter.TransmitDataAsync(DataUnit(new PayloadUnit(upload.Metadata.DatatypeId, new[] { item }), new Dictionary<string, string> { ["cachedfile_path_1"] = path }), default);

        var metadata = _server.Events.Single(e => e.Contains(upload.Checksum));
        Assert.Contains("\"Size\":10,", metadata);
    }

    private static TransmissionDataUnit DataUnit(PayloadUnit unit, Dictionary<string, string> metadata) =>
        new(new TransmissionData(new ClientInformation(ClientAppId.New(), "app", "1.0"),
            new TransmissionConfiguration(1, 1, default, Priority.Normal, null), new[] { unit }, metadata), TransmissionId.New(), DateTimeOffset.UtcNow);
}
