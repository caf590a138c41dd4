/*
 * Serves one item, FakeItem, as an IAudioCommodity through attribute-tagged methods for item
 * listing, support checks, property get and set, and event subscription. Property values live in
 * the plugin's own properties, so every caller reads and writes the same state. The Volume and
 * Muted setters compare the old and new values and, only when the value changes, invoke each
 * handler in _eventHandlers whose item and event name match. AddTestEventAsync is the one method
 * that adds to that dictionary, always under "VolumeChanged", and RemoveTestEventAsync deletes by
 * subscription id. Most methods that take an item reject any id other than FakeItem with
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Torritix.Client.Framework.Interfaces;

using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Commodity;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Identifiers;
using static Torritix.TechHub.Common.Utilities.BaseClasses.BaseCommoditySupport;
using Torritix.TechHub.Commodity.Test;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.Plugins;

[AllevexPlugin("{2468d2d8-539b-45dc-880a-4e69a317e9fa}", "Torritix Audio Commodity", "Handle audio commodities core properties and events.")]
public class AudioCommodity : BaseCommoditySupportPlugin
{
    /// <summary>
    /// Same identifier string that the AllevexPlugin attribute above is given.
    /// </summary>
    private const string Id = "{2468d2d8-539b-45dc-880a-4e69a317e9fa}";
    private const string Name = "Torritix Audio Commodity";
    /// <summary>
    /// Passed to the base constructor below.
    /// </summary>
    private const string LogId = nameof(AudioCommodity);
    private const string Description = "Handle audio commodities core properties and events.";
    /// <summary>
    /// Holds only FakeItem and is what ItemEnumeratorAsync returns.
    /// </summary>
    private readonly IEnumerable<ItemId> SupportedItemId;
    private TimeSpan? MyTimeSpanNull { get; set; }
    /// <summary>
    /// Returned by the getter until the first set.
    /// </summary>
    private int Volume { get; set; } = 666;
    private bool Muted { get; set; } = true;
    private OnOff NoiseSuppressionTransmitEnabled { get; set; } = OnOff.On;
    private TimeSpan MyTimeSpan { get; set; } = TimeSpan.Zero;
    private string AudioName { get; set; } = "TestAudioName";
    /// <summary>
    /// The single id that every item check compares against with ==.
    /// </summary>
    private readonly ItemId FakeItem = new ItemId("Torritix.Audio.Fake.0");

    /// <summary>
    /// Keyed by subscription id; each value's Item and EventName are what the setters filter on
    /// before invoking its handler.
    /// </summary>
    private readonly Dictionary<CommodityEventSubscriptionId, EventSubscriptionInfo> _eventHandlers = [];

    public AudioCommodity(IAgent agent) : base(LogId)
    {
        // Assigned here because an instance field initializer cannot refer to another instance
        // field such as FakeItem.
        SupportedItemId = [FakeItem];
    }

    /// <inheritdoc/>
    [ItemEnumerator(typeof(IAudioCommodity), AllowConcurrentCalls = true)]
    public Task<IEnumerable<ItemId>> ItemEnumeratorAsync(CancellationToken cancellationToken) => 
        Task.FromResult<IEnumerable<ItemId>>(SupportedItemId);

    /// <inheritdoc/>
    [OperationSupportChecker(typeof(IAudioCommodity), AllowConcurrentCalls = true)]
    public ValueTask<bool> SupportCheckerAsync(ItemId item, string memberName, CommodityOperation operation, CancellationToken cancellationToken) => 
        ValueTask.FromResult(item == FakeItem);

    /// <summary>
    /// The throw expression runs before any task exists, so a wrong item throws from the call
    /// itself rather than through a faulted task, unlike GetMutedAsync.
    /// </summary>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.GetProperty, "Volume", AllowConcurrentCalls = true)]
    public Task<int> GetVolumeAsync(ItemId item, CancellationToken cancellationToken)
    {
        return item != FakeItem
        ? throw new NotSupportedException($"Invalid Item: {item}")
        : Task.FromResult(Volume);
    }

    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.SetProperty, "Volume")]
    public async Task SetVolumeAsync(ItemId item, int newValue, CancellationToken cancellationToken)
    {
        if (item != FakeItem)
        {
            throw new NotSupportedException($"Invalid Item: {item}");
        }

        // Capturing the old value first means handlers fire only on a real change: setting 666 on
        // a fresh instance raises nothing, while setting 50 raises VolumeChanged with 50.
        var oldValue = Volume;
        Volume = newValue;

        if (newValue != oldValue)
        {
            // ToList copies the matches first, so a handler that adds or removes subscriptions
            // does not change the dictionary while it is being enumerated; handlers are awaited
            // one after another.
            foreach (var info in _eventHandlers.Values.Where(v => v.Item == FakeItem && v.EventName == "VolumeChanged").ToList())
            {
                // Sends the value that was just stored.
                await info.EventHandler.SafeInvokeAsync(this, new VolumeChangedArgs(Volume));
            }
        }
    }

    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.GetProperty, nameof(Muted))]
    public Task<bool> GetMutedAsync(ItemId item, CancellationToken cancellationToken)
    {
        // Reports a wrong item through the returned task, so the error appears when the caller
        // awaits.
        return item != FakeItem
        ? Task.FromException<bool>(new NotSupportedException($"Invalid Item: {item}"))
        : Task.FromResult(Muted);
    }

    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.SetProperty, nameof(Muted))]
    public async Task SetMutedAsync(ItemId item, bool newValue, CancellationToken cancellationToken)
    {
        if (item != FakeItem)
        {
            throw new NotSupportedException($"Invalid Item: {item}");
        }

        var oldValue = Muted;
        Muted = newValue;

        if (newValue != oldValue)
        {
            // Same filtering as the Volume setter, but on "MutedChanged".
            foreach (var info in _eventHandlers.Values.Where(v => v.Item == FakeItem && v.EventName == "MutedChanged").ToList())
            {
                await info.EventHandler.SafeInvokeAsync(this, new MutedChangedArgs(Muted));
            }
        }
    }

    /// <inheritdoc/>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.AddEvent, "VolumeChanged")]
    public Task<CommodityEventSubscriptionId> AddTestEventAsync(ItemId item, IObserver<EventArgs> observer, CancellationToken cancellationToken)
    {
        if (item != FakeItem)
        {
            // A faulted task rather than a throw, so nothing is stored for a wrong item.
            return Task.FromException<CommodityEventSubscriptionId>(new NotSupportedException($"Invalid Item: {item}"));
        }

        // A new id on every call, so the same observer subscribing twice gets two entries and is
        // notified twice.
        var subscription = CommodityEventSubscriptionId.New();
        // Forwards only the event args to the observer's OnNext; the sender is dropped.
        _eventHandlers[subscription] = new EventSubscriptionInfo(item, "VolumeChanged", (s, e) => observer.OnNext(e));

        return Task.FromResult(subscription);
    }

    /// <inheritdoc/>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.RemoveEvent, "VolumeChanged")]
    public Task RemoveTestEventAsync(CommodityEventSubscriptionId subscription, CancellationToken cancellationToken) => 
        !_eventHandlers.Remove(subscription) ? Task.FromException(new ArgumentException("Invalid Event Subscription identifier")) : Task.CompletedTask;

    /// <summary>
    /// Like GetVolumeAsync, a wrong item throws at call time.
    /// </summary>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.GetProperty, nameof(NoiseSuppressionTransmitEnabled), AllowConcurrentCalls = true)]
    public Task<OnOff> GetNoiseSuppressionTransmitEnabledAsync(ItemId item, CancellationToken ct)
    {
        return item != FakeItem
        ? throw new NotSupportedException($"Invalid Item: {item}")
        : Task.FromResult(NoiseSuppressionTransmitEnabled);
    }

    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.SetProperty, nameof(NoiseSuppressionTransmitEnabled))]
    public async Task SetNoiseSuppressionTransmitEnabledAsync(ItemId item, OnOff newValue, CancellationToken ct)
    {
        // Awaiting this completed task makes the method async, so the wrong-item exception below
        // reaches the caller through the returned task.
        var task = Task.CompletedTask;

        if (item != FakeItem)
        {
            throw new NotSupportedException($"Invalid Item: {item}");
        }

        // Stored without comparison, and no event is raised.
        NoiseSuppressionTransmitEnabled = newValue;

        await task;
    }

    /// <summary>
    /// Reads MyTimeSpan without checking the item, so any id returns the value.
    /// </summary>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.GetProperty, "TestTimeSpan", AllowConcurrentCalls = true)]
    public Task<TimeSpan> GetTestTimeSpanAsync(ItemId item, CancellationToken ct) => Task.FromResult(MyTimeSpan);

    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.SetProperty, "TestTimeSpan")]
    public async Task SetTestTimeSpanAsync(ItemId item, TimeSpan newValue, CancellationToken ct)
    {
        var task = Task.CompletedTask;

        if (item != FakeItem)
        {
            throw new NotSupportedException($"Invalid Item: {item}");
        }

        // Stored without raising any event.
        MyTimeSpan = newValue;

        await task;
    }

    /// <inheritdoc/>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.GetProperty, "TestTimeSpanNull", AllowConcurrentCalls = true)]
    public Task<TimeSpan?> GetTestTimeSpanNullAsync(ItemId item, CancellationToken ct) => Task.FromResult(MyTimeSpanNull);

    /// <inheritdoc/>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.SetProperty, "TestTimeSpanNull")]
    public async Task SetTestTimeSpanNullAsync(ItemId item, TimeSpan? newValue, CancellationToken ct)
    {
        var task = Task.CompletedTask;

        if (item != FakeItem)
        {
            throw new NotSupportedException($"Invalid Item: {item}");
        }

        // A null argument clears the stored value, and the getter then returns null.
        MyTimeSpanNull = newValue;

        await task;
    }

    /// <inheritdoc/>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.GetProperty, nameof(AudioName), AllowConcurrentCalls = true)]
    public Task<string> GetAudioNameAsync(ItemId item, CancellationToken ct) => Task.FromResult(AudioName);

    /// <inheritdoc/>
    [CommoditySupport(typeof(IAudioCommodity), CommodityOperation.SetProperty, nameof(AudioName))]
    public async Task SetAudioNameAsync(ItemId item, string newValue, CancellationToken ct)
    {
        var task = Task.CompletedTask;

        if (item != FakeItem)
        {
            throw new NotSupportedException($"Invalid Item: {item}");
        }

        // Stored as given, including null.
        AudioName = newValue;

        await task;
    }


}
