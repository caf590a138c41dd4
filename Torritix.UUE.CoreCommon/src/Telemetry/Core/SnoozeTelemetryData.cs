/*
 * Pairs a feature name with an action string and converts implicitly to a telemetry dictionary
 * keyed FeatureName and Action; the constructor's valueTo becomes ActionFromTo. Converting a null
 * instance throws NullReferenceException.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Telemetry.Core
{
    [ExcludeFromCodeCoverage]
    public class SnoozeTelemetryData
    {
        public SnoozeTelemetryData(string propertyName, string valueTo)
        {
            PropertyName = propertyName;
            ActionFromTo = valueTo;
        }

        public string PropertyName { get; }
        public string ActionFromTo { get; }

        public static implicit operator Dictionary<string, string>(SnoozeTelemetryData data) => new Dictionary<string, string>()
        {
            {"FeatureName", data.PropertyName},
            {"Action", data.ActionFromTo },
        };
    }
}
