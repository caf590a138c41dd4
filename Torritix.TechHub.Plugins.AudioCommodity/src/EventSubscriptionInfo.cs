/*
 * Immutable pairing of item and event name with the handler that AudioCommodity invokes.
 */
using System;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins;

internal record EventSubscriptionInfo(ItemId Item, string EventName, EventHandler<EventArgs> EventHandler);
