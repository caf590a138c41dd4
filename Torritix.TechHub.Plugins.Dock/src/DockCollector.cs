/*
 * Gathers dock data for a collector plugin: current dock info is read from a retriever when asked,
 * while dock state events the retriever pushes are kept in a bounded in-memory list. OnStart
 * starts the retriever and then subscribes to its events, and OnStop undoes this in reverse order.
 * Each cached event also raises a value-changed notification. The event collection method removes
 * from the cache the events it returns. Both collection methods throw when a specific item id
 * matches nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using IAgent = Torritix.Client.Framework.Interfaces.IAgent;
using static Torritix.TechHub.Common.Utilities.BaseClasses.BaseCollector;

namespace Torritix.TechHub.Plugins;
   
/// <summary>
/// This plugins collects dock information
/// </summary>
[DtpPluginAttribute(Id, Name, Description)]
[PluginRequires(Id = "{b06f1a67-adc4-44e2-9cb8-d178e3d5f0c5}", Version = "3.1.3.8174")]  
public class DockCollector : BaseCollectorPlugin
{
    private readonly IDockDataRetriever _dataRetriever;
    private const string Id = "{d0552ab4-112c-4636-b14d-22da5b740b27}";
    private const string Name = "Dock Collector Plugin";
    private const string LogId = "DockColl";
    private const string Description = "Collect dock data";
    /// <summary>
    /// Shared by the retriever's event callback and CollectDockEventData, so every access locks on
    /// this list.
    /// </summary>
    private readonly List<CollectionDatatypeItem<DockStateEvent>> _cachedEventItems = new();
    public const int MaxCachedEvents = 10;

    /// <summary>
    /// Constructor
    /// </summary>
    public DockCollector( IAgent agent ) : base( LogId )
    {
        _dataRetriever = new DockDataRetriever(agent, _log);
    }
   
    private void OnDockEventReceived(object? sender, (ItemId Id, DockStateEvent StateEvent, DateTimeOffset TimeStamp) item)
    {
        lock (_cachedEventItems)
        {
            _cachedEventItems.Add(new CollectionDatatypeItem<DockStateEvent>(item.StateEvent, item.Id, item.TimeStamp));
            // Oldest events go first: with 10 cached, an 11th arrival removes index 0, leaving the
            // newest 10.
            while (_cachedEventItems.Count > MaxCachedEvents)
            {
                _cachedEventItems.RemoveAt(0);
            }
        }

        // Raised outside the lock and only after the event is cached, so a collection call
        // triggered by it can find the event.
        OnDatatypeValueChanged(new DatatypeValueChangedArg(item.TimeStamp, item.StateEvent.Metadata.DatatypeId, item.Id));
    }

    /// <summary>
    ///  Plugin main startup method
    /// </summary>
    public override void OnStart()
    {
        _dataRetriever.StartUp();
        // Subscribing after StartUp means events raised during StartUp are not cached.
        _dataRetriever.DockEventReceived += OnDockEventReceived;
    }

    public override void OnStop()
    {
        // Unsubscribing first means events raised while closing down are not cached.
        _dataRetriever.DockEventReceived -= OnDockEventReceived;
        _dataRetriever.CloseDown();
    }

    [CollectionMethod]
    private List<CollectionDatatypeItem<DockInfo>> CollectDockData(ItemId itemId, CancellationToken e)
    {
        // A null result from the retriever is treated as an error. Otherwise entries are kept when
        // their id matches or itemId.IsAll is set, and each is wrapped with its own timestamp.
        var items = (_dataRetriever.GetAllDockData() 
                     ?? throw new InvalidOperationException(nameof(IDockDataRetriever) 
                                                            + " must not return null"))
            .Where(i => itemId.IsAll || i.id == itemId)
            .Select(i => new CollectionDatatypeItem<DockInfo>(i.info, i.id, i.now)).ToList();
        
        // We did not find the specific itemId if we're only getting 1 item and items is empty.
        if (itemId.IsSpecific && !items.Any())
        {
            throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} is non-existent");
        }
       
        return items;
    }
    
    [CollectionMethod]
    private List<CollectionDatatypeItem<DockStateEvent>> CollectDockEventData(ItemId itemId, CancellationToken e)
    {
        // Matching events are returned and dropped from the cache, while the others are kept for
        // later calls.
        var remainingItems = new List<CollectionDatatypeItem<DockStateEvent>>();
        var result = new List<CollectionDatatypeItem<DockStateEvent>>();
        lock (_cachedEventItems)
        {
            foreach (CollectionDatatypeItem<DockStateEvent> item in _cachedEventItems)
            {
                if (itemId.IsAll || item.ItemId == itemId)
                {
                    result.Add(item);
                }
                else
                {
                    remainingItems.Add(item);
                }
            }

            // Throwing here leaves the cache untouched, because it is rebuilt only after this
            // check.
            if (itemId.IsSpecific && !result.Any())
            {
                throw new ArgumentOutOfRangeException( nameof(itemId), $"This itemId {itemId} is non-existent");
            }
            // The cache is refilled with only the unmatched events, so each cached event is
            // returned at most once.
            _cachedEventItems.Clear();
            _cachedEventItems.AddRange(remainingItems);
            return result;
        }
    }
}
