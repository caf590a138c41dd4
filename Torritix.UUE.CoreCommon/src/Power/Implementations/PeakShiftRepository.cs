/*
 * Reads and writes peak shift settings through a system power configuration that is fetched once
 * at construction. Its field is readonly and there is no ResetConfiguration. Reads wrap the raw
 * data in PeakShiftModel, and writes translate the configuration's ErrorEnum result into the local
 * Error enum by name.
 */
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Repositories;

namespace Torritix.UUE.CoreCommon.Power.Implementations;

public class PeakShiftRepository : IPeakShiftRepository
{
    private readonly ILog _log;

    private readonly Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.ISystemPowerConfiguration _systemPowerConfiguration;

    public PeakShiftRepository(IRepository repository, ILog log)
    {
        _log = log;
        _systemPowerConfiguration = repository.GetConfiguration<Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.ISystemPowerConfiguration>();
    }

    public PeakShiftModel GetPeakShift()
    {
        var peakShift = _systemPowerConfiguration.GetPeakShiftInformation();

        if (peakShift == null)
        {
            _log.Warning($"PeakShift: GetPeakShift returned a null value.");
            throw new SettingsNotFoundException($"PeakShift: GetPeakShift returned a null value.");
        }

        // A non-success error is only logged; the data is still wrapped and returned.
        if (peakShift.Error != ErrorEnum.Success)
        {
            _log.Warning($"PeakShift: GetPeakShift returned an error: {peakShift.Error}");
        }

        return new PeakShiftModel(peakShift);
    }

    public Error SetPeakShift(PeakShiftModel peakshiftModel)
    {
        if (peakshiftModel == null)
        {
            throw new ArgumentNullException($"PeakShift: {nameof(SetPeakShift)} peakshift model cannot be null.");
        }

        var result = _systemPowerConfiguration.SetPeakShiftInformation(peakshiftModel.PeakShift);

        if (result != ErrorEnum.Success)
        {
            _log.Warning($"PeakShift: {nameof(SetPeakShift)} returned an error: {result}");
        }

        // The value maps by name, so an ErrorEnum name that is missing from Error fails to parse
        // and throws below. An undefined numeric value prints as digits, which TryParse accepts as
        // that number. The variable named error holds the parse success flag, not an error.
        var error = Enum.TryParse(result.ToString(), out Error peakShiftError);

        if (!error)
        {
            throw new SettingsNotFoundException($"PeakShift: {nameof(SetPeakShift)} peakshift value {result} cannot be parsed.");
        }

        return peakShiftError;
    }
}
