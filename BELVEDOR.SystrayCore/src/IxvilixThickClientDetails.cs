/*
 * Holds the thick client's executable path, its unique id and, when a product name is given, the
 * HKCU registry key that SystrayTheme watches for the UI theme.
 */
using System;
using Microsoft;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.SystrayCore
{
    public class IxvilixThickClientDetails : IThickClientDetails
    {
        /// <summary>
        /// Leaves ThickClientProductRegKey null, so SystrayTheme falls back to the form
        /// application's ProductRegKey and IxvilixSystrayCore's error log falls back to the config
        /// path.
        /// </summary>
        public IxvilixThickClientDetails(string thickClientFullPath, Guid consoleUniqueId)
        {
            Requires.NotNullOrWhiteSpace(thickClientFullPath, nameof(thickClientFullPath));
            Requires.NotEmpty(consoleUniqueId, nameof(consoleUniqueId));

            ThickClientFullPath = thickClientFullPath;
            ThickClientUniqueId = consoleUniqueId;
        }

        /// <summary>
        /// Every argument except suiteName must be non-blank; an explicit null or blank companyName
        /// is rejected even though the parameter has a default.
        /// </summary>
        public IxvilixThickClientDetails(string thickClientFullPath, Guid consoleUniqueId, string productName, string suiteName = null, string companyName = "Torritix")
        {
            Requires.NotNullOrWhiteSpace(thickClientFullPath, nameof(thickClientFullPath));
            Requires.NotEmpty(consoleUniqueId, nameof(consoleUniqueId));
            Requires.NotNullOrWhiteSpace(companyName, nameof(companyName));
            Requires.NotNullOrWhiteSpace(productName, nameof(productName));

            ThickClientFullPath = thickClientFullPath;
            ThickClientUniqueId = consoleUniqueId;
            // Example: company "Torritix", suite "Suite", product "App" gives
            // SOFTWARE\Torritix\Suite\App; with a blank suite it gives SOFTWARE\Torritix\App.
            ThickClientProductRegKey = string.IsNullOrWhiteSpace(suiteName) ? $@"SOFTWARE\{companyName}\{productName}" : $@"SOFTWARE\{companyName}\{suiteName}\{productName}";
        }

        public string ThickClientFullPath { get; }

        public Guid ThickClientUniqueId { get; }

        public string ThickClientProductRegKey { get; }
    }
}
