/*
 * Static persisted store of the last monthly settings timestamp; its getter calls Get with
 * DateTime.MinValue.
 */
using System;
using Torritix.Obviria.Configuration;

namespace Torritix.UUE.CoreCommon.Telemetry.Configurations
{
    public sealed class CollaborationTelemetryPersistConfiguration : Config<CollaborationTelemetryPersistConfiguration>
    {
        public static ConfigValue<DateTime> CollaborationMonthySettingsLastTimeStamp { get => Get(DateTime.MinValue); set => Set(value); }
    }
}
