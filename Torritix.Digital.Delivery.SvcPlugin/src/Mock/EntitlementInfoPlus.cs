/*
 * Extends EntitlementInfo with two timestamps, a next display time and a viewed-on time, each
 * starting at DateTime.MinValue.
 */
using Torritix.Digital.Delivery.Core.D3MessageData;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Digital.Delivery.SvcPlugin.Mock
{
    [ExcludeFromCodeCoverage]
    class EntitlementInfoPlus : EntitlementInfo
    {
        public DateTime NextDisplayTime { get; set; } = DateTime.MinValue;
        public DateTime ViewedOn { get; set; } = DateTime.MinValue;
    }
}
