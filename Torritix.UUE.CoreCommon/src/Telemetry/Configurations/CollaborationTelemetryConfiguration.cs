/*
 * Exposes the date the collaboration monthly settings were last sent as a DateTime property backed
 * by a static persisted value, and reports that static type so a loader can bind it to storage.
 * Because the store is static, every instance shares one value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.UUE.CoreCommon.Configurations;

namespace Torritix.UUE.CoreCommon.Telemetry.Configurations
{
    public class CollaborationTelemetryConfiguration : ConfigurationBase, ICollaborationTelemetryConfiguration
    {
        public const string FileName = "Collaboration.cfg";

        public DateTime CollaborationMothlySettingsLastSentDate
        {
            get => CollaborationTelemetryPersistConfiguration.CollaborationMonthySettingsLastTimeStamp;
            set => CollaborationTelemetryPersistConfiguration.CollaborationMonthySettingsLastTimeStamp = value;
        }

        [ExcludeFromCodeCoverage]
        public override Type GetInternalConfigurationType()
        {
            return typeof(CollaborationTelemetryPersistConfiguration);
        }
    }
}
