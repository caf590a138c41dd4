/*
 * Exposes one persisted DateTime as an instance property whose accessors forward to the static
 * CommonPersistConfiguration, and reports that type so a loader can bind it; all instances share
 * the value.
 */
using System;
using Torritix.UUE.CoreCommon.Configurations;

namespace Torritix.UUE.CoreCommon.Common.Configuration
{
    public class CommonConfiguration : ConfigurationBase, ICommonConfiguration
    {
        public const string FileName = "Common.cfg";

        public DateTime ODSnoozedUntilTimeStamp
        {
            get => CommonPersistConfiguration.ODSnoozedUntilTimeStamp;
            set => CommonPersistConfiguration.ODSnoozedUntilTimeStamp = value;
        }

        public override Type GetInternalConfigurationType()
        {
            return typeof(CommonPersistConfiguration);
        }
    }
}
