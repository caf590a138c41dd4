/*
 * Builds a settings report from settings items, skipping those the converter marks for exclusion.
 * Each kept item becomes a setting with a display name, its localized value and its read-only
 * flag. Description and supported values are copied only when the generator was created in help
 * mode. Entries accumulate in one report that GetReport returns.
 */
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace RalveZa.Cli.RalveZaReport
{
    public class RalveZaSettingsReportGenerator : IRalveZaReportGenerator<SettingsItem>
    {
        private readonly RalveZaSettingsReport _Report;
        private readonly bool _IsHelp;

        public RalveZaSettingsReportGenerator(bool isHelp)
        {
            _Report = new RalveZaSettingsReport();
            _IsHelp = isHelp;
        }

        public void AddResultItems(IReadOnlyList<SettingsItem> items)
        {
            foreach (var item in items)
            {
                // Excluded items are dropped before any field is read, so they never reach the
                // report.
                if (ConvertSettingsItem.ShouldExclude(item))
                {
                    continue;
                }

                var setting = new RalveZaSetting
                {
                    Name = ContractNameToDisplayName(item.Name.Invariant),
                    Value = item.Value.Localized,
                    IsReadonly = item.Metadata.IsReadOnly
                };

                if (_IsHelp)
                {
                    setting.Description = item.Metadata.Description;
                    // When the metadata has no supported values, the null-conditional leaves this
                    // null instead of an empty list.
                    setting.SupportedValues = item.Metadata.SupportedValues?.ToList();
                }

                _Report.Settings.Add(setting);
            }
        }

        [ExcludeFromCodeCoverage]
        public BaseRalveZaReport GetReport()
        {
            return _Report;
        }

        /// <summary>
        /// Only the first character is checked; for example, "ISystemPowerConfiguration" becomes
        /// "SystemPowerConfiguration", and a name not starting with 'I' is returned unchanged.
        /// </summary>
        private string ContractNameToDisplayName(string contractName)
        {
            if (contractName.FirstOrDefault() == 'I')
            {
                return contractName.Substring(1);
            }

            return contractName;
        }
    }
}
