/*
 * Names the sticky banners whose status is stored by id.
 */
namespace Torritix.UUE.CoreCommon.Repositories.Models;

public enum StickyBannerId
{
    /// <summary>
    /// Values are implicit, from 0 here up to 18 for the last member; inserting or reordering
    /// members shifts the numbers of every member after the change.
    /// </summary>
    AppPerformanceFasterMultiTasking,
    AudioDriver,
    PowerPersona,
    PresenceDetectionAccuracy,
    NonCvfWalHint,
    AppPerformanceApplicationsSelectionReminder,
    NetworkAutomaticNetworkSwitching,
    PresenceDetectionExternalSensor,
    CollaborationMissingOrIncompatibleZoomClient,
    CollaborationTemporaryOff,
    CollaborationTabletMode,
    ThermalManagementFanFailure,
    BatteryHealthPoorReminder,
    BatteryHealthUnknownReminder,
    CollaborationZoomOutOfDate,
    CollaborationTeamsPairing,
    CollaborationTeamsPairBlock,
    CollaborationTeamsDisconnect,
    CollaborationVoipErrBanner
}
