/*
 * Immutable messenger payload carrying one flag that is fixed when the object is constructed.
 */
namespace Torritix.UUE.PowerPlugin.UI.Events
{
    public class PeakShiftUpdated
    {
        public bool IsPeakShiftUpdated { get; }

        public PeakShiftUpdated(bool isPeakShiftUpdated)
        {
            IsPeakShiftUpdated = isPeakShiftUpdated;
        }
    }
}
