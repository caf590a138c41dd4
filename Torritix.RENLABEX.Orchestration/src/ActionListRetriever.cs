using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.RENLABEX.Orchestration.Interfaces;

/// <summary>What the orchestrator does with the datatypes of an action list.</summary>
public enum ActionType
{
    ScheduledCollection,
    MidnightAnalysis,
    MidnightComputedAlert,
    RealtimeAlert,
    Collection,
    Analysis,
    ComputedAlert
}

/// <summary>When an action list applies.</summary>
public enum ActionTime
{
    OnStartup,
    Midday,
    Midnight,
    Realtime
}

public enum ActionPriority
{
    Low,
    Standard,
    High
}

/// <summary>A datatype (and item) an action applies to.</summary>
public record ActionElement(DatatypeId DatatypeId, ItemId ItemId);

/// <summary>Gives the datatypes of an action at a time, with the action's priority where it names one.</summary>
public interface IActionListRetriever
{
    Task<(IEnumerable<ActionElement>, ActionPriority?)> RetrieveAsync(ActionType action, ActionTime time, CancellationToken ct);
}

/// <summary>
/// Reads the action lists from TDU.json beside this assembly, else from the copy embedded in it. Each list names its
/// action, time, optional priority and datatypes (by datatype name, with an optional item id).
/// </summary>
public class ActionListRetriever : IActionListRetriever
{
    private const string FileName = "TDU.json";
    private readonly IDtpLog? _log;
    private readonly Lazy<List<ActionList>> _lists;

    public ActionListRetriever(IDtpLog? log)
    {
        _log = log;
        _lists = new Lazy<List<ActionList>>(Load);
    }

    public Task<(IEnumerable<ActionElement>, ActionPriority?)> RetrieveAsync(ActionType action, ActionTime time, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var lists = _lists.Value.Where(l => l.Action == action && l.Time == time).ToList();
        IEnumerable<ActionElement> elements = lists
            .SelectMany(l => l.Datatypes)
            .Select(d => new ActionElement(
                DatatypeMetadataVault.GetDatatypeId(d.Name) ?? throw new InvalidDataException($"{FileName}: no datatype is named {d.Name}."),
                d.ItemId is null ? ItemId.All : new ItemId(d.ItemId)))
            .ToList();
        return Task.FromResult((elements, lists.Select(l => l.Priority).FirstOrDefault(p => p != null)));
    }

    private List<ActionList> Load()
    {
        string file = Path.Combine(Path.GetDirectoryName(typeof(ActionListRetriever).Assembly.Location) ?? AppContext.BaseDirectory, FileName);
        using Stream stream = File.Exists(file)
            ? File.OpenRead(file)
            : typeof(ActionListRetriever).Assembly.GetManifestResourceStream(FileName)!;
        _log?.Trace($"Action lists read from {(File.Exists(file) ? file : "the embedded copy")}");
        return JsonSerializer.Deserialize<List<ActionList>>(stream, Options) ?? new List<ActionList>();
    }

    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private record ActionList(ActionType Action, ActionTime Time, ActionPriority? Priority, List<ActionDatatype> Datatypes);

    private record ActionDatatype(string Name, string? ItemId);
}
