using Torritix.Obviria.FrameworkCore.Diagnostics;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace TorvoRia
{
    /// <summary>
    /// Provides static methods that give information about the platform and system. 
    /// </summary>
    public class PlatformInfo
    {
        #region Constructor
        #pragma warning disable CS1591
        public PlatformInfo()
        { }
        #pragma warning restore CS1591
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the system information like manufacturer, SKU and product name.
        /// </summary>
        /// <param name="manufacturer">The PC manufacturer.</param>
        /// <param name="productName">The PC model.</param>
        /// <param name="sku">The PC model number.</param>
        /// <returns><b>True</b> if the method succeeds; <b>false</b> otherwise.</returns>
        [ExcludeFromCodeCoverage]
        public static bool GetSystemInfo(out string manufacturer, out string productName, out string sku)
        {
            // The out values start empty, so callers get empty strings rather than null whenever
            // this returns false.
            manufacturer = string.Empty;
            sku = string.Empty;
            productName = string.Empty;
            try
            {
                //Get System Manufacturer from MS_SystemInformation
                using (var query = new ManagementObjectSearcher("ROOT\\WMI", "Select SystemManufacturer, SystemProductName, SystemSKU from MS_SystemInformation"))
                using (var results = query.Get())
                {
                    // Only the first result is used; it returns true at once, and no results at
                    // all returns false.
                    foreach (ManagementObject mo in results.Cast<ManagementObject>())
                    {
                        // A property returned as null throws NullReferenceException on ToString,
                        // and the method then returns false; values read before the failure stay
                        // in the outputs.
                        manufacturer = mo["SystemManufacturer"].ToString();
                        sku = mo["SystemSKU"].ToString();
                        productName = mo["SystemProductName"].ToString();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to get System info.");
            }
            return false;
        }

        /// <summary>
        /// Parse the product name to get the model ID and convert the model ID to a SystemModel enum value.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="modelId">The model ID.</param>
        /// <returns>A SystemModel enum value.</returns>
        public static SystemModel ConvertToModelID(string productName, out string modelId)
        {
            // modelId stays empty unless a token matches the pattern.
            modelId = string.Empty;
            if (string.IsNullOrEmpty(productName))
            {
                return SystemModel.Unknown;
            }

            try
            {             
                bool isValueFound = false;

                // Parse the product name to get the modelId
                foreach (var val in productName.Trim().ToUpper().Split(' '))  // Choose the first matching value as the modelId.
                {
                    // Matching runs on each space-separated, uppercased token. For example,
                    // "LAPTOP DA91234" gives modelId "DA91234", because D followed by A maps to
                    // premium laptops.
                    isValueFound = Regex.IsMatch(val, _ModelIdPattern);
                    if (isValueFound)
                    {
                        modelId = val;
                        break;
                    }
                }

                if (isValueFound)  // Map model ID to SystemModel.
                {
                    // The pattern guarantees at least seven characters, so reading modelId[0] and
                    // modelId[1] is always in range.
                    switch (modelId[0])
                    {
                        case 'C': // Chromebook
                            return SystemModel.TorritixChromebooks;
                        case 'D': // Laptop or Premium Laptop
                            return modelId[1] == 'A' ? SystemModel.TorritixPremiumLaptops : SystemModel.TorritixLaptops;
                        case 'E': // Client Desktop
                            return SystemModel.TorritixDesktops;
                        case 'P': // Pro Laptop
                            return SystemModel.TorritixProLaptops;
                        case 'Q': // Pro Desktop
                            return SystemModel.TorritixProDesktops;
                        case 'M': // Pro Max Laptop
                            return SystemModel.TorritixProMaxLaptops;
                        case 'F': // Pro Max Desktop
                            return SystemModel.TorritixProMaxDesktops;
                        case 'R': // Pro Ruggedized Laptop
                            return SystemModel.TorritixProRuggedLaptops;
                        // Unreachable while the first pattern class matches these cases, but it
                        // keeps the switch complete if the pattern changes.
                        default:
                            return SystemModel.Unknown;
                    }
                }
                else  // Search alternative names in product name string
                {
                    var model = SystemModel.Unknown;
                    // The fallback picks the first enum name, in declaration order, that appears
                    // anywhere in the uppercased product name.
                    foreach (var val in Enum.GetNames(typeof(SystemModel)))
                    {
                        if (productName.ToUpper().Contains(val.ToUpper()))
                        {
                            Enum.TryParse(val, true, out model);
                            break;
                        }
                    }
                    return model;
                }

            }
            catch (Exception ex)
            {
                // Any parsing failure maps to Unknown, so callers never see an exception from this
                // method.
                return SystemModel.Unknown;
            }
        }

        #endregion Public Methods

        #region Private Variable
        /// <summary>
        /// Seven characters: a family letter, a variant character, a class character, and then four
        /// digits.
        /// </summary>
        private static readonly string _ModelIdPattern = @"^[CDEPQMFR][ABC012789][MRST0-9][0-9]{4}$";
        #endregion
    }
}
