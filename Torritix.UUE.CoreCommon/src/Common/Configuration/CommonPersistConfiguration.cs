/*
 * Static store behind CommonConfiguration. Get is called with DateTime.MinValue and Set with the
 * assigned value, and ConfigValue<DateTime> converts implicitly to and from DateTime.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Configuration;

namespace Torritix.UUE.CoreCommon.Common.Configuration
{
    [ExcludeFromCodeCoverage]
    internal sealed class CommonPersistConfiguration : Config<CommonPersistConfiguration>
    {
        public static ConfigValue<DateTime> ODSnoozedUntilTimeStamp { get => Get(DateTime.MinValue); set => Set(value); }
    }
}
