/*
 * Immutable messenger payload whose single flag is set once in the constructor and cannot change
 * afterwards.
 */
namespace Torritix.UUE.PowerPlugin.UI.Events
{
    public class DynamicChargeUpdated
    {
        public bool IsDynamicChargeUpdated { get; }

        public DynamicChargeUpdated(bool isDynamicChargeUpdated)
        {
            IsDynamicChargeUpdated = isDynamicChargeUpdated;
        }
    }
}
