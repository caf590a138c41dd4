/*
 * Holds a subscription's data type, item id and request in read-only fields set once by the
 * primary constructor.
 */
using System;
using Torritix.TechHub.Sdk.BaseClientSdk;

namespace RalveZa.DthProxy.Plugin.DtpProxy;

/// <summary>
/// Parameters for a subscription
/// </summary>
internal class SubscriptionInfo(Type type, string item, Subscription req)
{
    public readonly Type Datatype = type;
    public readonly string ItemId = item;
    public readonly Subscription Request = req;
}
