/*
 * Stores when collaboration monthly settings telemetry was last sent.
 */
namespace Torritix.UUE.CoreCommon.Telemetry.Configurations;

public interface ICollaborationTelemetryConfiguration
{
    DateTime CollaborationMothlySettingsLastSentDate { get; set; }
}
