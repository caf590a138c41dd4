using System;
using System.Text.RegularExpressions;

namespace RalveZa.Cli
{
    /// <summary>
    /// Names the CLI shows for contract categories that carry another name in the contracts: the proximity sensor is
    /// the "PresenceDetection" feature (the name the gains report and the feature list use).
    /// </summary>
    internal static class CliContractMapping
    {
        private const string CliPresenceDetection = "PresenceDetection";
        private const string ContractProximitySensor = "ProximitySensor";

        /// <summary>
        /// Turns a CLI name in an argument into its contract name, e.g. "-PresenceDetection.WalkAwayLock=true" into
        /// "-ProximitySensor.WalkAwayLock=true"; other arguments stay as they are.
        /// </summary>
        public static string PreProcessNameMapping(string argument)
        {
            return Regex.Replace(argument, "^-" + CliPresenceDetection + @"(?=\.|=|$)", "-" + ContractProximitySensor, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Turns a contract category (without its leading "I") into the name the CLI shows.
        /// </summary>
        public static string PostProcessForRename(string category)
        {
            return string.Equals(category, ContractProximitySensor, StringComparison.OrdinalIgnoreCase) ? CliPresenceDetection : category;
        }
    }
}
