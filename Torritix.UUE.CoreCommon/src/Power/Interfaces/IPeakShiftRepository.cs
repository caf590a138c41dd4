/*
 * Reads and writes peak shift settings; writes report an Error code.
 */
using Torritix.UUE.CoreCommon.Power.Models;

namespace Torritix.UUE.CoreCommon.Power.Interfaces;

public interface IPeakShiftRepository
{
    PeakShiftModel GetPeakShift();
    Error SetPeakShift(PeakShiftModel peakshiftModel);
}
