/*
 * Asks the retriever for every keyboard record and wraps each in a CollectionDatatypeItem carrying
 * its data, ItemId and collection time. A request for all items gets every record; a request for
 * one item gets only the records whose ItemId matches it. KeyboardDataEx is the record the
 * retriever hands over.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Collector plugin for Keyboard md collection
/// </summary>
[DtpPlugin(Id, Name, Description)]
public class KeyboardCollector : BaseCollectorPlugin
{
    private const string Id = "{2a4ffa66-1313-4fbc-b856-ed75c641e05d}";
    private const string Name = "Keyboard Collector Plugin";
    private const string LogId = "KeyColl";
    private const string Description = "Collect keyboard data";

    private readonly IKeyboardRetriever _retriever;
    
    /// <summary>
    /// Error message published in log when the collect fails
    /// </summary>
    internal const string ErrorMessage = "Failure during the collection of Keyboard information.";

    public KeyboardCollector(IAgent agent) : base(LogId)
    {
        // _log is set up by the base constructor with LogId, so the retriever logs under that id.
        _retriever = new KeyboardRetriever(_log);
    }
    
    /// <summary>
    ///  Keyboard collection 
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    [BaseCollector.CollectionMethod]
    private List<CollectionDatatypeItem<KeyboardData>> CollectKeyboardData(ItemId itemId, CancellationToken cancellationToken)
    {
        var keyboardDataList = _retriever.GetAllKeyboardData();
        // The retriever returns null when it finds no keyboard, and this yields an empty list even
        // for a specific itemId, so that request does not throw.
        if (keyboardDataList == null)
        {
            return [];
        }

        if (itemId.IsAll)
        {
            return keyboardDataList.Select(keyboardData => 
                new CollectionDatatypeItem<KeyboardData>(keyboardData.Data, keyboardData.ItemId, keyboardData.CollectionTime)).ToList();
        }

        var itemData = keyboardDataList
            .Where(keyboardData => keyboardData.ItemId == itemId)
            .Select(keyboardData =>
                new CollectionDatatypeItem<KeyboardData>(keyboardData.Data, keyboardData.ItemId, keyboardData.CollectionTime)).ToList();

        // This throws only when at least one keyboard was found but none has the requested id.
        if (!itemData.Any())
        {
            throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} does not exist");
        }
        return itemData;
    }
}

/// <summary>
/// Holds a keyboard's id and collection time next to its payload until the collector copies them
/// into a CollectionDatatypeItem.
/// </summary>
public class KeyboardDataEx
{
    public required ItemId ItemId { get; init; }
    public required DateTimeOffset CollectionTime { get; init; }
    public required KeyboardData Data { get; init; }
}
