/*
 * Holds the configuration that an applicability result was computed under, for comparison when the
 * cache is checked.
 */
using Torritix.Obviria.Update.Operations.Domain.Models;

namespace Torritix.Obviria.Update.Operations.Domain
{
    public class ApplicabilityCacheConfig
    {
        public LegacyDcuConfig LegacyDcuConfig;

        public ApplicabilityCacheConfig()
        {
        }
    }
}
