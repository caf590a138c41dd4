/*
 * Abstract base giving every subclass one shared static logger, created for the PlatinumProvider
 * type.
 */
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum
{
    internal abstract class PlatinumProvider
    {
        protected PlatinumProvider() { }

        protected static readonly ILog Logger = LogManager.GetLogger(typeof(PlatinumProvider));
    }
}
