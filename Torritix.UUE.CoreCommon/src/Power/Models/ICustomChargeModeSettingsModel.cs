/*
 * Holds custom charge thresholds: start and stop levels, minimum, maximum and dead band.
 */
namespace Torritix.UUE.CoreCommon.Power.Models;

public interface ICustomChargeModeSettingsModel
{
    int Start { get; set; }

    int Stop { get; set; }

    int Minimum { get; set; }

    int Maximum { get; set; }

    int DeadBand { get; set; }
}
